namespace BundleGUI.ViewModels
{
    /// <summary>
    /// Error codes; UserCancelled carries the explicit numeric value 1223.
    /// </summary>
    public enum Error
    {
        UserCancelled = 1223,
    }
}
