/*
 * Tests an external updater program by building a throwaway install folder under the temp
 * directory, running the updater as a child process, and then checking files, one registry value
 * and its console output. The constructor sets up an app folder with old firmware, an
 * install-state file, a copy of the updater, a config that points UpdateUrl at a local version
 * file, and a fake registry entry with DisplayVersion 1.0. RunUpdateProcessor starts that copy
 * under Mono when the test itself runs on Mono, and directly otherwise. Dispose deletes the whole
 * tree, and xUnit makes a new instance for each test, so every test starts from a fresh layout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    public class UpdateProcessorTests : IDisposable
    {
        /// <summary>
        /// Registry path of the uninstall entry, written as folder segments so it can be joined
        /// under the fake registry root.
        /// </summary>
        private const string UninstallKey = @"LocalMachine/software/wow6432node/microsoft/windows/currentversion/uninstall/{59e4abe5-321d-4aae-b126-eef62bb1648f}";
        /// <summary>
        /// A new GUID for each instance keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
        private readonly string app;
        private readonly string registryValues;

        public UpdateProcessorTests()
        {
            app = Path.Combine(root, "app");
            Directory.CreateDirectory(Path.Combine(app, "Firmware", "old"));
            File.WriteAllText(Path.Combine(app, "Firmware", "old", "old.hex"), "old");
            File.WriteAllText(Path.Combine(app, "Selrevan_Control_Center.InstallState"), "state");
            // The updater runs from inside app, with app as its working directory.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateProcessor.exe"), Path.Combine(app, "UpdateProcessor.exe"));

            string updateXml = Path.Combine(root, "update.xml");
            File.WriteAllText(updateXml, "<SelrevanControlCenter><version>3.1.4</version></SelrevanControlCenter>");
            // The config sends the updater to the local update.xml, whose version 3.1.4 the
            // reachable case expects to find in the registry.
            File.WriteAllText(Path.Combine(app, "UpdateProcessor.exe.config"),
                "<configuration><appSettings><add key=\"UpdateUrl\" value=\"" + updateXml + "\" /></appSettings></configuration>");

            // Mono keeps the registry as folders under MONO_REGISTRY_PATH.
            registryValues = Path.Combine(root, "registry", UninstallKey, "values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(registryValues));
            File.WriteAllText(registryValues, "<values><value name=\"DisplayVersion\" type=\"string\">1.0</value></values>");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string RunUpdateProcessor()
        {
            // A .exe cannot be run directly on Mono, so the child is started as mono with the file
            // name as its argument, found through WorkingDirectory.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : Path.Combine(app, "UpdateProcessor.exe"), mono ? "UpdateProcessor.exe" : "")
            {
                WorkingDirectory = app,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Points the child's registry at the fake tree, so the DisplayVersion it writes lands
            // in registryValues.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall
                // the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AppliesUpdateZipAndStartsMainApp(bool versionFileReachable)
        {
            // Without the version file, the updater must still apply the zip but leave
            // DisplayVersion at 1.0.
            if (!versionFileReachable)
            {
                File.Delete(Path.Combine(root, "update.xml"));
            }
            string content = Path.Combine(root, "content");
            Directory.CreateDirectory(Path.Combine(content, "Firmware", "fw2"));
            File.WriteAllText(Path.Combine(content, "readme.txt"), "new readme");
            File.WriteAllText(Path.Combine(content, "Firmware", "fw2", "fw.hex"), "new firmware");
            ZipFile.CreateFromDirectory(content, Path.Combine(app, "update.zip"));
            // The main program the updater restarts: Mono starts it, and it stops for want of WPF.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selrevan_Control_Center.exe"), Path.Combine(app, "Selrevan_Control_Center.exe"));

            string output = RunUpdateProcessor();

            Assert.Equal("new readme", File.ReadAllText(Path.Combine(app, "readme.txt")));
            Assert.Equal("new firmware", File.ReadAllText(Path.Combine(app, "Firmware", "fw2", "fw.hex")));
            // The old firmware folder and the install-state file must be gone, and the extraction
            // folder named update must be removed afterward.
            Assert.False(Directory.Exists(Path.Combine(app, "Firmware", "old")));
            Assert.False(File.Exists(Path.Combine(app, "Selrevan_Control_Center.InstallState")));
            Assert.False(Directory.Exists(Path.Combine(app, "update")));
            Assert.Contains(versionFileReachable ? ">3.1.4<" : ">1.0<", File.ReadAllText(registryValues));
            Assert.Contains("Starting main app...", output);
            Assert.DoesNotContain("[ERROR]", output);
        }

        [Fact]
        public void MissingUpdateZipReportsErrorAndCopiesNothing()
        {
            // No update.zip exists in this test, so the run must fail before any copying, registry
            // change or deletion.
            string output = RunUpdateProcessor();

            Assert.Contains("[ERROR]", output);
            Assert.DoesNotContain("Copying file", output);
            Assert.Contains(">1.0<", File.ReadAllText(registryValues));
            Assert.True(File.Exists(Path.Combine(app, "Selrevan_Control_Center.InstallState")));
        }
    }
}
