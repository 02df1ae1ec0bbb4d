/*
 * Uses the WiX toolset libraries for two extraction steps. One unbinds a bundle executable into a
 * target folder; the other extracts the files stored in an MSI package into a folder.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml;
using System.Windows;
using Microsoft.Deployment.WindowsInstaller.Package;
using Microsoft.Deployment.WindowsInstaller;

namespace BundleGUI.helpers
{
    public class ExtractMsiFilesHelper
    {
        public static void ExtractMsiFromBundle(string bundlePath, string targetFolder)

        {
            Unbinder u = null;
            try
            {
                u = new Unbinder();
                // Unbinder messages are written to the console through the handler below.
                u.Message += MessageEventHandlerMethod;
                u.Unbind(bundlePath, OutputType.Bundle, targetFolder);
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown, so callers cannot tell from
                // this method whether unbinding succeeded.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (u != null)
                {
                    // Temporary files are deleted whether Unbind succeeded or threw; the null
                    // check covers a constructor that threw.
                    u.DeleteTempFiles();
                }
            }
        }
        public static void ExtractFilesFromMsi(string msiFilePath, string targetFolder) {
            // WorkingDirectory on the package is the folder ExtractFiles writes into, so it is set
            // before extracting.
            using (InstallPackage package = new InstallPackage(msiFilePath, DatabaseOpenMode.Transact))
            {
                package.WorkingDirectory = targetFolder;
                using (var session = Installer.OpenPackage(package, true)) {
                    package.ExtractFiles();
                }
                package.Close();
            }
        }

        private static void MessageEventHandlerMethod(object sender, MessageEventArgs e)
        {
            // Prints each message's id, level, resource name and source line numbers.
            Console.WriteLine("MESSAGE: ID: {0}, LEVEL: {1}, RESOURCE: {2}, LINES: {3}", e.Id, e.Level, e.ResourceName, e.SourceLineNumbers);
        }
    }
}
