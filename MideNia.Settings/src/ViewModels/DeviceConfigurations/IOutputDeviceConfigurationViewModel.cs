using System.Threading.Tasks;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// An output device, which runs once its configuration is applied.
    /// </summary>
    public interface IOutputDeviceConfigurationViewModel : IDeviceConfigurationViewModel
    {
        bool RunOnApplicationStart { get; set; }

        bool FailedOnApplicationStart { get; set; }

        Task ApplyConfiguration();

        Task<bool> IsRunning();
    }
}
