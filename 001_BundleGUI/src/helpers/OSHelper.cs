/*
 * Compares the running OS version against fixed major.minor thresholds to answer Windows version
 * checks.
 */
using System;

namespace BundleGUI.helpers
{
    public class OSHelper
    {
        public static bool IsWindows10Higher()
        {
            return Environment.OSVersion.Version >= new Version(10, 0);
        }
        public static bool IsWindowsServer2012R2Higher()
        {
            // Version 6.3 is shared by Windows Server 2012 R2 and Windows 8.1, so both pass.
            return Environment.OSVersion.Version >= new Version(6, 3);
        }
    }
}
