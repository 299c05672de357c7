/*
 * Applies a packaged update to the main application: Main stops its running processes, extracts
 * the archive into an "update" folder beside this executable, copies that tree over the install
 * directory, records the new version in the registry, then deletes the staging folder and restarts
 * the application. Every directory is resolved from this assembly's location, while the archive,
 * the InstallState file and the restarted executable are named relative to the current working
 * directory. Any exception aborts the remaining steps, sets exit code 1 and tries to relaunch the
 * old application.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;
namespace UpdateProcessor
{
    class Program
    {
        /// <summary>
        /// Process name without extension; ".exe" is appended when launching.
        /// </summary>
        private const string MAIN_APP_FILE_NAME = "Selrevan_Control_Center";
        private const string UPDATE_ZIP_FILE = "update.zip";

        /// <summary>
        /// Step order matters: processes must exit before their files are overwritten, and the
        /// staging folder is removed only after its contents were copied.
        /// </summary>
        private static void Main(string[] args)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Title = "Update Processor - Selrevan Control Center";
            try
            {
                Console.WriteLine("Starting...");
                StopMainProcess();
                ExtractUpdate();
                CopyPasteUpdate();
                RemoveInstallStateFile();
                DeleteFolder();
                StartMainProcess();
                Console.WriteLine("Exiting...");
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR] : "+ex.Message);
                Console.WriteLine("[ERROR] : " + ex.StackTrace);
                Environment.ExitCode = 1;
                // Restarts whatever version is present so a failed update does not leave the
                // application stopped; the check uses the working directory, not the assembly
                // directory.
                if (File.Exists(MAIN_APP_FILE_NAME + ".exe")) StartMainProcess();
            }
        }

        /// <summary>
        /// Clears the staging folder first, because extracting onto files that already exist there
        /// would throw.
        /// </summary>
        private static void ExtractUpdate()
        {
            var extractTo = GetEmptyExtractToPath();
            Console.WriteLine("Removing existing firmwares...");
            // Old firmware subfolders are removed because the later copy only adds and overwrites
            // and would otherwise leave stale ones behind.
            RemoveExistingFirmwares();
            Console.WriteLine("Completed removed firmwares...");
            Console.WriteLine("Starting extraction...");
            ZipFile.ExtractToDirectory(UPDATE_ZIP_FILE, extractTo);
            Console.WriteLine("Completed extraction...");
        }

        private static void RemoveInstallStateFile()
        {
            Console.WriteLine("Removing *.InstallState files...");
            File.Delete("Selrevan_Control_Center.InstallState");
        }

        /// <summary>
        /// Deletes only subdirectories of Firmware, recursively; files lying directly in Firmware
        /// stay, and a missing Firmware folder is a no-op.
        /// </summary>
        public static void RemoveExistingFirmwares()
        {
            var executingAssemblyPath = GetExecutingAssemblyPath();
            var firmwarePath = Path.Combine(executingAssemblyPath, "Firmware");
            if (Directory.Exists(firmwarePath))
            {
                foreach (var directory in Directory.EnumerateDirectories(firmwarePath))
                {
                    Console.WriteLine("Deleting directory : " + directory);
                    Directory.Delete(directory,true);
                }
            }
        }

        /// <summary>
        /// Reads the version from the update manifest and writes it as DisplayVersion under a fixed
        /// uninstall key in HKLM. A manifest error logs and returns without touching the registry;
        /// a registry failure, such as missing write access, is only logged.
        /// </summary>
        private static void UpdateDisplayVersion()
        {
             System.Version latestVersion = null;
            string updateUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"] ?? "https://updates.example/production/update.xml";
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(updateUrl);
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.MoveToContent();
                var element_name = string.Empty;
                // Only a root element with this exact name is scanned; any other root yields no
                // version.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SelrevanControlCenter"))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Remembers the latest opened element so the following text node can
                            // be matched to it.
                            element_name = reader.Name;
                        }
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                switch (element_name)
                                {
                                    case "version":
                                        // Each text node under a "version" element overwrites the
                                        // previous one, so the last occurrence wins; an unparsable
                                        // value throws into the catch below.
                                        latestVersion = new Version(reader.Value);
                                        break;
                                
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return;
            }
            finally
            {
                reader?.Close();
            }

            string keyName = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{59E4ABE5-321D-4AAE-B126-EEF62BB1648F}";
            // Falls back to "2.0" when the manifest had no version element.
            string value = latestVersion?.ToString() ?? "2.0";

            try
            {
                // OpenSubKey returns null when the key is absent, handled below instead of
                // throwing.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisplayVersion", value);
                        Console.WriteLine("Version in Programs and Features updated successfully.");
                    }
                    else
                    {
                        Console.WriteLine("Application not found in Programs and Features.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }

        private static void CopyPasteUpdate()
        {
            Console.WriteLine("Starting files copy...");
            var extractTo = GetExtractToPath();
            // Called before copying, so the registry already shows the new version even if the
            // copy then fails.
            UpdateDisplayVersion();
            DirectoryInfo source = new DirectoryInfo(extractTo);
            var target = GetExecutingAssemblyPath();
            // Overwrites existing files in the install directory but deletes nothing that is
            // absent from the update.
            source.DeepCopy(target);
            Console.WriteLine("Completed files copy...");
        }

        private static void StartMainProcess()
        {
            Console.WriteLine("Starting main app...");
            Process.Start(MAIN_APP_FILE_NAME + ".exe");
        }

        private static void StopMainProcess()
        {
            Console.WriteLine("Stoping running processes...");
            Process[] processes = Process.GetProcessesByName(MAIN_APP_FILE_NAME);
            foreach (Process proc in processes)
            {
                Console.WriteLine("Killing process : " + proc.ProcessName);
                proc.Kill();
                // Waits so the process has released its files before extraction and copying begin.
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Returns the staging folder beside this executable, creating it when missing; existing
        /// contents are left alone.
        /// </summary>
        private static string GetExtractToPath()
        {
            var executingAssemblyPath = GetExecutingAssemblyPath();
            var extractTo = Path.Combine(executingAssemblyPath, "update");
            if (!Directory.Exists(extractTo))
            {
                Console.WriteLine("Creating directory : " + extractTo);
                Directory.CreateDirectory(extractTo);
            }
            return extractTo;
        }

        private static string GetEmptyExtractToPath()
        {
            var extractTo = GetExtractToPath();
            Console.WriteLine("Directory exist, Deleting existing files in : " + extractTo);
            DirectoryInfo info = new DirectoryInfo(extractTo);
            // Empties the folder in place, deleting files and then subdirectories with their
            // contents.
            foreach (System.IO.FileInfo file in info.GetFiles()) file.Delete();
            foreach (System.IO.DirectoryInfo subDirectory in info.GetDirectories()) subDirectory.Delete(true);
            return extractTo;
        }

        /// <summary>
        /// Directory of this assembly, which is the install directory that the update targets.
        /// </summary>
        private static string GetExecutingAssemblyPath()
        {
            var exeAssemblyPath = Assembly.GetExecutingAssembly().Location;
            FileInfo exeAssemblyFileInfo = new FileInfo(exeAssemblyPath);
            Console.WriteLine("Executing Assembly Path : " + exeAssemblyFileInfo.DirectoryName);
            return exeAssemblyFileInfo.DirectoryName;
        }

        /// <summary>
        /// Resolves the same "update" folder as GetExtractToPath, creating it if missing so the
        /// delete below finds it.
        /// </summary>
        private static string GetDeleteToPath()
        {
            var executingAssemblyPath = GetExecutingAssemblyPath();
            var extractTo = Path.Combine(executingAssemblyPath, "update");
            if (!Directory.Exists(extractTo))
            {
                Console.WriteLine("Creating directory : " + extractTo);
                Directory.CreateDirectory(extractTo);
            }
            return extractTo;
        }

        private static string GetDeleteToPathZip()
        {
            var executingAssemblyPath = GetExecutingAssemblyPath();
            var extractTo = Path.Combine(executingAssemblyPath, UPDATE_ZIP_FILE);
            if (!Directory.Exists(extractTo))
            {
                Console.WriteLine("Creating directory : " + extractTo);
                Directory.CreateDirectory(extractTo);
            }
            return extractTo;
        }
        
        private static void DeleteFolder()
        {
            var extractTo = GetDeleteToPath();
            Console.WriteLine("Directory exist, Deleting existing files in : " + extractTo);
            DirectoryInfo info = new DirectoryInfo(extractTo);
            // Recursive delete removes the staging folder and everything that was extracted into
            // it.
            info.Delete(true);
        }
    }

    public static class DirectoryInfoExtensions
    {

        /// <summary>
        /// Mirrors the whole tree under directory into destinationDir: all subdirectories are
        /// created first, so every file's target folder exists before files are copied with
        /// overwrite.
        /// </summary>
        public static void DeepCopy(this DirectoryInfo directory, string destinationDir)
        {

            foreach (var dir in Directory.GetDirectories(directory.FullName, "*", SearchOption.AllDirectories))
            {
                string dirToCreate = dir.Replace(directory.FullName, destinationDir);
                Directory.CreateDirectory(dirToCreate);
            }

            foreach (string fromFileName in Directory.GetFiles(directory.FullName, "*.*", SearchOption.AllDirectories))
            {
                string toFileName = fromFileName.Replace(directory.FullName, destinationDir);
                // Overwrite is on, so an existing file with the same name is replaced.
                File.Copy(fromFileName, toFileName, true);
                Console.WriteLine("Copying file to : " + toFileName);
            }
        }
    }

}
