namespace MideNia.Settings.ViewModels
{
    /// <summary>
    /// The settings screen that hosts the <see cref="ISettingsViewModel"/> pages.
    /// </summary>
    public interface ISettingsPageViewModel
    {
    }
}
