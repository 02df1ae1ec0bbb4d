/*
 * Defines the command-line switch strings as static fields.
 */
namespace BundleGUI.Constants
{
    public static class CommandArg
    {
        public static string Silent = "/S";
        public static string Install = "/Install";
        public static string UpgradeInstall = "/Upgrade";
        public static string Uninstall = "/Uninstall";
        public static string AutoUpdate = "/AutoUpdate";
        /// <summary>
        /// Switches ending in '=' take their value in the same argument, right after the equals
        /// sign.
        /// </summary>
        public static string InstallFolder = "/InstallFolder=";
        public static string OutputFile = "/OutputFile=";
        public static string Language = "/Language=";
    }
}
