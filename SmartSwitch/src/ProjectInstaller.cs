/*
 * Installer step that, on install, finds the install folder from the installer context parameters
 * and runs PnPutil to add the bundled USB DFU driver INF. Rollback, commit and uninstall only call
 * the base installer. Errors in the driver step are shown in a message box, not thrown, so they do
 * not stop the install.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace Smart_Switch
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        public ProjectInstaller()
        {
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            try
            {

                String action = "";
                string assemblypath = "";


                // With no parameters, assemblypath stays empty, so the INF path starts at the root
                // of the current drive.
                if (Context.Parameters.Count > 0)
                {
                    foreach (string key in Context.Parameters.Keys)
                    {

                        // Keys are matched case-insensitively by lowercasing them first.
                        if (key.ToLower().Equals("action"))
                            action = Context.Parameters[key];

                        if (key.ToLower().Equals("assemblypath"))
                            assemblypath = Context.Parameters[key];
                    }
                    // Drops the file name to leave the folder, e.g. "C:\App\SmartSwitch.exe"
                    // becomes "C:\App"; a path with no backslash makes Substring throw, which the
                    // catch below reports.
                    assemblypath = assemblypath.Substring(0, assemblypath.LastIndexOf("\\"));
                }

                string infPath = assemblypath + "\\dfu-prog-usb-1.2.2\\atmel_usb_dfu.inf";

                // Sysnative lets a 32-bit process reach the 64-bit PnPutil that WOW64 redirection
                // would otherwise hide.
                Process p = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,

                        FileName = "C:\\Windows\\Sysnative\\PnPutil.exe",
                        Arguments = "-i -a \"" + infPath + "\"",
                    }
                };
                using (p)
                {
                    p.Start();
                    // Stderr is read asynchronously while stdout is read, so a full pipe cannot
                    // block the child process.
                    Task<string> error = p.StandardError.ReadToEndAsync();
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // A nonzero exit code shows both output streams together.
                    if (p.ExitCode != 0)
                        MessageBox.Show(output + error.Result, "Error!");
                }
                        
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,"Error!");
            }

        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);


        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
