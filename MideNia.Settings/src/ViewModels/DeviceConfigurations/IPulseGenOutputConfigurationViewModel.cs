namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// The PulseGen output, connected over a serial port.
    /// </summary>
    public interface IPulseGenOutputConfigurationViewModel : IOutputDeviceConfigurationViewModel
    {
        ComPortSettingsViewModel ConnectionOptions { get; }
    }
}
