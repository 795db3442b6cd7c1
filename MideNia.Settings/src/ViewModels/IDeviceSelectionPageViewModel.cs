using Prism.Regions;

namespace MideNia.Settings.ViewModels
{
    /// <summary>
    /// The first-run page that detects light control and output devices.
    /// </summary>
    public interface IDeviceSelectionPageViewModel : INavigationAware
    {
    }
}
