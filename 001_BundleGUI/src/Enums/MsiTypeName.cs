namespace BundleGUI.Enums
{
    /// <summary>
    /// Static string names for three MSI package kinds: Aip, ReZoom and BEBuilder.
    /// </summary>
    public class MsiTypeName
    {
        public static string Aip = "Aip";
        public static string ReZoom = "ReZoom";
        public static string BEBuilder = "BEBuilder";
    }
}
