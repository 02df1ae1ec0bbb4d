using Microsoft.Win32;
using System;

namespace AipUninstaller
{
    class Program
    {
        private static string SILENT_MODE = "/s";

        static void Main(string[] args)
        {
            var uninstallKey = Registry.LocalMachine.OpenSubKey(Constant.PRODUCT_REGISTRY, true);
            string uninstallString = "";

            if (uninstallKey != null)
            {
                var uninstallVal = uninstallKey.GetValue(Constant.UNINSTALL_KEY)?.ToString();
                var quietUninstallVal = uninstallKey.GetValue(Constant.QUIET_UNINSTALL_KEY)?.ToString();

                uninstallString = uninstallVal;

                // Only a first argument of "/s" in any case selects the quiet command; "/s"
                // elsewhere does not.
                if (args.Length != 0 && args[0].ToLower() == SILENT_MODE)
                {
                    uninstallString = quietUninstallVal;
                }

                if (args.Length != 0 && !String.IsNullOrEmpty(uninstallString))
                {
                    // Every "/s" or "/S" option is left out of the joined options, so it never
                    // reaches the uninstaller.
                    var para = String.Join(" ", Array.FindAll(args, arg => arg.ToLower() != SILENT_MODE));
                    uninstallString = $"{uninstallString} {para}";
                }

                Console.WriteLine("Uninstall String: " + uninstallString);
            }

            // Also reached when the key exists but the chosen value is missing, since a null
            // string counts as not installed.
            if (String.IsNullOrEmpty(uninstallString))
            {
                Console.WriteLine("The Melnonia ActiveImage Protector not installed, the product registry not found!");
                return;
            }

            string processName, arguments;

            // A quoted path keeps its quotes; if no closing quote exists, IndexOf returns -1 and
            // the whole string becomes the name.
            if (uninstallString.StartsWith("\""))
            {
                processName = uninstallString.Substring(0, uninstallString.IndexOf("\"", 1) + 1);
                arguments = uninstallString.Substring(uninstallString.IndexOf("\"", 1) + 1);
            }
            else if (uninstallString.IndexOf(' ') < 0)
            {
                processName = uninstallString;
                arguments = "";
            }
            else
            {
                processName = uninstallString.Substring(0, uninstallString.IndexOf(' '));
                arguments = uninstallString.Substring(uninstallString.IndexOf(' ') + 1);
            }

            // Executable uninstallers get "/AipUninstall" appended after any passed options.
            if (processName.Contains(".exe"))
            {
                arguments = String.Format("{0} {1}", arguments, "/AipUninstall");
            }

            // Start the uninstall process
            RunProcess(processName, arguments);
        }

        private static void RunProcess(string processName, string args)
        {
            Console.WriteLine("Process Name: {0}, arguments: {1}", processName, args);

            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.FileName = processName;
                p.StartInfo.Arguments = args;
                p.StartInfo.UseShellExecute = false;
                // Output is redirected and read in the background, so a full pipe cannot stop the
                // uninstaller while the tool waits for exit.
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.WaitForExit();
            }
        }
    }
}
