/*
 * Command-line switch strings, kept as mutable statics.
 */
namespace BundleGUI.Enums
{
    public static class CommandArg
    {
        public static string Silent = "/S";
        public static string Install = "/AipInstall";
        public static string UpgradeInstall = "/AipUpgrade";
        public static string Uninstall = "/AipUninstall";
        public static string DefaultUninstall = "/uninstall";
        public static string Reboot = "/AipReboot";
        public static string Agent = "/AipAgent";
        public static string Mount = "/AipMount";
        public static string TaskTray = "/TaskTray";
        public static string Tracking = "/AipTracking";
        public static string WinPE = "/Winpebuild";
        public static string Console = "/AipConsole";
        public static string ImageExplorer = "/ImageExplorer";
        public static string ExtractMsi = "/ExtractMsi";
        /// <summary>
        /// Entries ending in '=' take their value directly after the equals sign, with no space in
        /// between.
        /// </summary>
        public static string MsiOutputPath = "/MsiOutputPath=";
        public static string RemoveLog = "/AipRemoveLog";
        public static string RemoveHistory = "/AipRemoveHistory";
        public static string RemoveSchedules = "/AipRemoveSchedules";
        public static string AutoUpdate = "/AutoUpdate";
        public static string InstallFolder = "/InstallFolder=";
        public static string ProductKey = "/ProductKey=";
        public static string OutputFile = "/OutputFile=";
        /// <summary>
        /// Unlike the other entries, this one has no leading slash, so it reads as a property-style
        /// name rather than a switch.
        /// </summary>
        public static string KeepSettings = "KEEP_SETTINGS";
    }
}
