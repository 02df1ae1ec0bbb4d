namespace BundleGUI.Enums
{
    /// <summary>
    /// Update-check states with explicit values 0 to 5, starting with Unknown.
    /// </summary>
    public enum UpdateState
    {
        Unknown = 0,
        Initializing = 1,
        Checking = 2,
        Current = 3,
        Available = 4,
        Failed = 5,
    }
}
