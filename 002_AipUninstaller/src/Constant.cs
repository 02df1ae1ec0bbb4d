namespace AipUninstaller
{
    /// <summary>
    /// Registry names for the product key under HKLM and the values read from it by the
    /// uninstaller.
    /// </summary>
    public sealed class Constant
    {
        public const string PRODUCT_REGISTRY = @"SOFTWARE\Melnonia\ActiveImage Protector";

        public const string UNINSTALL_KEY = "UninstallString";

        public const string QUIET_UNINSTALL_KEY = "QuietUninstallString";

        public const string DISPLAY_VERSION = "DisplayVersion";

        public const string INSTALL_LOCATION = "InstallLocation";
    }
}
