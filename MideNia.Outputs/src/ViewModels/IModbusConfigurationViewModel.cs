using MideNia.Settings.ViewModels.DeviceConfigurations;

namespace MideNia.Outputs.ViewModels
{
    /// <summary>
    /// A Modbus device over a serial port or TCP/IP; input and output share its view.
    /// </summary>
    public interface IModbusConfigurationViewModel : IDeviceConfigurationViewModel
    {
        ConnectionType SelectedConnectionType { get; set; }

        IConnectionOptionsViewModel ConnectionOptions { get; }
    }
}
