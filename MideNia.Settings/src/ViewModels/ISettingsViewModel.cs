using System.Threading.Tasks;

namespace MideNia.Settings.ViewModels
{
    /// <summary>
    /// One page of the settings screen; loads its values when selected and saves them when left.
    /// </summary>
    public interface ISettingsViewModel
    {
        string Name { get; }

        bool IsSupportedByLicense();

        Task OnSelectedAsync();

        Task OnSelectionChangingAsync();
    }
}
