/*
 * Lets a windowed process write console output. Attach first tries to join the console of the
 * process reached through Parent() twice, and creates a new console if that fails. Write and
 * WriteLine then go through System.Console, and Free detaches the process again.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace BundleGUI.helpers
{
    public class ConsoleHelper
    {
        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(Int32 Pid);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();
        public static bool Free()
        {
            return FreeConsole();
        }
        public static bool Attach()
        {
            // AttachConsole returns false if that process has no console or attaching fails, which
            // leads to creating a fresh console instead.
            if (!AttachConsole(Process.GetCurrentProcess().Parent().Parent().Id))
            {
                AllocConsole();
            }
            // The result is always true; it does not report whether AttachConsole or AllocConsole
            // succeeded.
            return true;
        }
        public static void Write(string message)
        {
            Console.Write(message);
        }
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
