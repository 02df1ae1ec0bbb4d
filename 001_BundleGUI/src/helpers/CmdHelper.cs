/*
 * Runs a command line through a hidden cmd.exe by typing it into the shell's redirected standard
 * input, followed by "&exit" so the shell ends once the command finishes. One method returns what
 * the shell wrote to standard output; the other returns the shell's exit code.
 */
using System.Diagnostics;

namespace BundleGUI.helpers
{
    public static class CmdHelper
    {
        public static string RunCmdGetResult(string cmdStr)
        {

            using (Process pro = new Process())
            {
                // For example, "dir" becomes "dir &exit". Without the trailing exit, the shell
                // would keep waiting for input and WaitForExit would not return.
                string fullcmd = string.Format("{0} {1}", cmdStr, "&exit");
                pro.StartInfo.FileName = "cmd.exe";
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.RedirectStandardInput = true;
                pro.StartInfo.RedirectStandardOutput = true;
                pro.StartInfo.RedirectStandardError = true;
                pro.StartInfo.CreateNoWindow = true;
                pro.Start();
                pro.StandardInput.WriteLine(fullcmd);

                pro.StandardInput.AutoFlush = true;
                // Both outputs are read before waiting, so a full pipe cannot block the child.
                // Only standard output is returned.
                pro.BeginErrorReadLine();
                // ReadToEnd returns only once cmd.exe closes its output, which happens after it
                // exits.
                string output = pro.StandardOutput.ReadToEnd();
                pro.WaitForExit();
                pro.Close();
                return output;
            }
        }

        public static int RunCmdGetExitCode(string cmdStr)
        {
            using (Process pro = new Process())
            {
                string fullcmd = string.Format("{0} {1}", cmdStr, "&exit");

                pro.StartInfo.FileName = "cmd.exe";
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.RedirectStandardInput = true;
                pro.StartInfo.RedirectStandardOutput = true;
                pro.StartInfo.RedirectStandardError = true;
                pro.StartInfo.CreateNoWindow = true;
                pro.Start();
                pro.StandardInput.WriteLine(fullcmd);

                pro.StandardInput.AutoFlush = true;
                // Both streams are drained asynchronously and, with no handlers attached,
                // discarded, so the child cannot stall on a full pipe while WaitForExit waits.
                pro.BeginOutputReadLine();
                pro.BeginErrorReadLine();
                pro.WaitForExit();
                // This is the exit code of the cmd.exe process started here, which ends through
                // the appended exit command.
                int returnCode = pro.ExitCode;
                pro.Close();
                return returnCode;
            }
        }
    }
}
