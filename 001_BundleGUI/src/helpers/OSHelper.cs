using System;

namespace BundleGUI.helpers
{
    public class OSHelper
    {
        public static bool IsWindows10Higher()
        {
            // Build and revision of Version(6, 3) are undefined, so every 6.3.x build passes.
            return Environment.OSVersion.Version >= new Version(6, 3);
        }
        public static bool IsWindowsServer2012R2Higher()
        {
            return Environment.OSVersion.Version >= new Version(6, 3);
        }
    }
}
