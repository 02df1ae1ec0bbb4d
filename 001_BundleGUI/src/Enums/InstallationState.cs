namespace BundleGUI.Enums
{
    /// <summary>
    /// Stages from Initializing through Applied or Failed, with fixed values 0 to 6.
    /// </summary>
    public enum InstallationState
    {
        Initializing = 0,
        Detecting = 1,
        Waiting = 2,
        Planning = 3,
        Applying = 4,
        Applied = 5,
        Failed = 6,
    }
}
