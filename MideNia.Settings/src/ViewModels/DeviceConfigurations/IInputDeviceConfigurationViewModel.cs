using System.Threading.Tasks;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// An input device, whose connection can be tested.
    /// </summary>
    public interface IInputDeviceConfigurationViewModel : IDeviceConfigurationViewModel
    {
        Task TestConnection();
    }
}
