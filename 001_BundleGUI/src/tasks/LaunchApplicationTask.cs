/*
 * Unpacks an MSI from the installer bundle and prepares a launch command for the unpacked
 * application, reporting progress only through three optional handler fields. Run clears the old
 * extraction folder, extracts and administratively installs the MSI into the temp path, and
 * updates settings.ini if it is present. Any exception skips the remaining steps.
 */
using System;
using System.IO;
using System.Windows.Forms;

using BundleGUI.helpers;

namespace BundleGUI.Tasks
{
    public class LaunchApplicationTask
    {
        public TaskStartHandler TaskStartEvent;
        public TaskCompleteHandler TaskCompleteEvent;
        public TaskFailedHandler TaskFailedEvent;

        public void Run()
        {
            try
            {
                TaskStartEvent?.Invoke();
                string tempPath = Path.GetTempPath();
                string extractFolder = Path.Combine(tempPath, Constants.PrineFen.Manufactor, Constants.PrineFen.Product);

                if (Directory.Exists(extractFolder))
                {
                    TmpFilesHelper.DeleteDirectory(extractFolder);
                }

                // Extract .msi file
                ExtractMsiFilesHelper.ExtractMsiFromBundle(MainBA.Model.Engine.StringVariables["WixBundleOriginalSource"], tempPath);

                string msiFilepath = Path.Combine(tempPath, @"AttachedContainer\MsiInstaller.msi");
                // The /a switch does an administrative install that copies files into TARGETDIR,
                // /qn hides the UI, and start /wait holds the command until msiexec exits, so
                // settings.ini exists before it is checked.
                string cmd = string.Format(@"start /wait msiexec.exe /a ""{0}"" /qn TARGETDIR=""{1}""", msiFilepath, tempPath);
                MainBA.RunCmd(cmd);

                string settingsFilename = $@"{tempPath}\{Constants.PrineFen.Manufactor}\{Constants.PrineFen.Product}\settings.ini";
                if (File.Exists(settingsFilename))
                {
                    IniHelper.SetValue("Language", "default", Localization.GetOSLanguage(), settingsFilename);
                }

                // Launch application
                cmd = string.Format(@"cd ""{0}"" && C: && start {1}", extractFolder, Constants.PrineFen.AppExe);
                // The launch command is handed to the handler, not executed here.
                TaskCompleteEvent?.Invoke(cmd);
            }
            catch (Exception ex)
            {
                // Only the message is passed on, not the exception.
                TaskFailedEvent?.Invoke(ex.Message);
            }
        }


        public delegate void TaskStartHandler();
        public delegate void TaskCompleteHandler(string launchCmd);
        public delegate void TaskFailedHandler(string errorMsg);
    }
}
