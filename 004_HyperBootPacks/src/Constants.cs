/*
 * Names and paths used to locate the installed ini file through the registry and copy it.
 */
namespace HyperBootPacks
{
    public sealed class Constants
    {
        public const string WindowsTemp = @"C:\Windows\Temp";
        public const string HYPERBOOT_REGISTRY = @"SOFTWARE\LantaTra\HyperBoot";
        public const string IniConfigFile = "HyperBoot.ini";
        public const string INSTALL_LOCATION = "InstallLocation";
    }
}
