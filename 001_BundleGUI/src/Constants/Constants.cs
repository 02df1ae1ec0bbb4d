/*
 * Holds installer-wide settings as mutable statics in two classes. PrineFen holds product naming,
 * directory names, links, install folders, setup executable names, keys and the required space.
 * TmpFileName holds the names of embedded resources that are copied to the temp directory.
 */
namespace BundleGUI.Constants
{
    internal static class PrineFen
    {
        public static string Manufactor = "Melnonia";
        public static string Product = "ActiveImage Protector";
        public static string MainPackageId = "ActiveImage Protector";
        public static string AppExe = "ActiveImage Protector.exe";
        public static string AppExeName = "ActiveImage Protector";
        /// <summary>
        /// TmpFilesHelper.GetTmpFilesPath joins this onto the machine TMP directory, so changing it
        /// moves where every copied resource lands.
        /// </summary>
        public static string TmpDirName = "AIP.tmp";
        public static string BackupDirName = "AIP.bk";
        public static string MD5_Prefix = "<MD5_PREFIX>";
        public static string SupportUrl = "https://www.backupvendor.example/en-us/backup-company/contacts/";
        public static string LicenseUrl = "https://www.backupvendor.example/en-us/backup-company/license/";
        public static string PrivacyUrl = "https://www.backupvendor.example/en-us/backup-company/privacy/";
        public static string HomeUrl = "https://www.backupvendor.example";
        public static string NewsUrl = "https://www.backupvendor.example";
        public static string TelemetryUrlFormat = "";
        /// <summary>
        /// The component folders below repeat this prefix as separate literals, so changing it does
        /// not move them.
        /// </summary>
        public static string BothInstallDir = @"C:\Program FIles\Melnonia";
        public static string BEBuilderInstallDir = @"C:\Program FIles\Melnonia\Boot Environment Builder";
        public static string ReZoomInstallDir = @"C:\Program FIles\Melnonia\ReZoom it!";
        public static string AASInstallDir = @"C:\Program FIles\Melnonia\Authentication Service";
        public static string HyperBootInstallDir = @"C:\Program FIles\Melnonia\HyperBoot";
        /// <summary>
        /// These setup names cover the same four components as the install folders above and the
        /// ComponentSize entries.
        /// </summary>
        public static string BEBuilderExeName = "Setup-BEBuilder.exe";
        public static string ReZoomExeName = "Setup-ReZoom.exe";
        public static string AASExeName = "Setup-AAS.exe";
        public static string HyperBootExeName = "Setup-HyperBoot.exe";
        public static string OEM_PRODUCT_KEY_DESKTOP = "<OEM_PRODUCT_KEY_DESKTOP>";
        public static string OEM_PRODUCT_KEY_SERVER = "<OEM_PRODUCT_KEY_SERVER>";
        public static int RequiredSpace = 400; 
    }
    /// <summary>
    /// Plain file names without folders; TmpFilesHelper resolves them against the temp directory
    /// and the embedded Resources folders.
    /// </summary>
    internal static class TmpFileName
    {
        public static string AdGif = "advertisement.gif";
        public static string LoadingGif = "loading.gif";
        public static string ActivationDll = "AipActivation.dll";
        public static string DriverZip = "driver.zip";
        public static string Uninstaller = "uninstaller.exe";
        public static string VBsysteminfo = "systeminfo.vbs";
    }
}
