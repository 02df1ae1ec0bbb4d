namespace BundleGUI.Enums
{
    /// <summary>
    /// Absent, Present and Newer, with fixed values 0 to 2.
    /// </summary>
    public enum DetectionState
    {
        Absent = 0,
        Present = 1,
        Newer = 2,
    }
}
