using MideNia.Settings.ViewModels.DeviceConfigurations;

namespace MideNia.Outputs.ViewModels
{
    /// <summary>
    /// A device that exchanges values as delimited text over a serial port or TCP/IP.
    /// </summary>
    public interface IDigitalDeviceConfigurationViewModel : IDeviceConfigurationViewModel
    {
        ConnectionType SelectedConnectionType { get; set; }

        IConnectionOptionsViewModel ConnectionOptions { get; }
    }
}
