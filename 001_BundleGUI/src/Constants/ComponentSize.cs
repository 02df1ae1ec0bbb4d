/*
 * Size figures, one static int per installable part. They are mutable fields rather than
 * constants, so any code can change them at run time.
 */
namespace BundleGUI.Constants
{
    public static class ComponentSize
    {
        /// <summary>
        /// Same unit as PrineFen.RequiredSpace, which is 400.
        /// </summary>
        public static int InstallerSelf = 410;
        public static int Agent = 570;
        public static int MountDriver = 4;
        public static int TrackingDriver = 3;
        public static int Console = 300;
        public static int ImageExplorer = 15;
        public static int RemoteConsole = 300;
        public static int BEBuilder = 3800;
        public static int ReZoom = 215;
        public static int AAS = 186;
        public static int HyperBoot = 490;
    }
}
