namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    /// <summary>
    /// The Advantech analog output, whose profile file can be dropped on the device page.
    /// </summary>
    public interface IAdvantechOutputConfigurationViewModel : IOutputDeviceConfigurationViewModel
    {
        string ProfileFilePath { get; set; }
    }
}
