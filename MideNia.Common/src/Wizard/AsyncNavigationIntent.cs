namespace MideNia.Common.Wizard
{
    /// <summary>
    /// Why a wizard navigates between pages.
    /// </summary>
    public enum AsyncNavigationIntent
    {
        Forward,
        Backward,
        Cancel
    }
}
