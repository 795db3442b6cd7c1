/*
 * Keeps a port number for a connection and mirrors it into the shared
 * AppConnections.PrivenexEndPoint, which holds the port as its decimal string. The value starts as
 * a default configuration object until LoadConfiguration replaces it with the section read from
 * the Synchron configuration file. SaveConfiguration reads that file again and replaces only this
 * section before writing, so the other sections it read go back out unchanged. PortNumber and the
 * private EndPoint are both announced through PropertyChanged whenever the port is set or loaded.
 */
using System.ComponentModel;
using SyncApp.Domain.Configurations.Synchron;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services;
using SyncApp.Common;

namespace SyncApp.ViewModels.Synchron;

public class SynchronPrivenexConnectionViewModel : IDevicePrivenexConnectionViewModel, IConfigurableViewModel, INotifyPropertyChanged
{
    private readonly AppConnections _appConnections;
    private static readonly string ConfigurationFilePath = AppFilePaths.SynchronConfigurationFilePath;

    private SynchronPrivenexConnectionConfiguration _configuration;

    public SynchronPrivenexConnectionViewModel(AppConnections appConnections)
    {
        _appConnections = appConnections;
        // Default configuration, so PortNumber is readable and settable before any file has been
        // loaded.
        _configuration = new();
    }

    /// <summary>
    /// The endpoint is just the port as text: port 5000 gives "5000".
    /// </summary>
    private string EndPoint => PortNumber.ToString();

    public int PortNumber
    {
        get => _configuration.PortNumber;
        set
        {
            // The shared endpoint is written only on a real change, but both notifications below
            // are raised on every set, even when the value is the same.
            if (_configuration.PortNumber != value)
            {
                _configuration.PortNumber = value;
                _appConnections.PrivenexEndPoint = EndPoint;
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortNumber)));
        }
    }

    public void LoadConfiguration(IConfigurationService configurationService)
    {
        var deviceConfiguration = configurationService.LoadFromFile<SynchronConfiguration>(ConfigurationFilePath);
        _configuration = deviceConfiguration.SynchronPrivenexConnectionConfiguration;
        // Loading bypasses the property setter, so the shared endpoint is pushed and the change
        // notifications are raised here.
        _appConnections.PrivenexEndPoint = EndPoint;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(PortNumber)));
    }

    public void SaveConfiguration(IConfigurationService configurationService)
    {
        // Read-modify-write: the whole file is loaded so that only this section is overwritten
        // when it is saved.
        var existingConfiguration = configurationService.LoadFromFile<SynchronConfiguration>(ConfigurationFilePath);
        existingConfiguration.SynchronPrivenexConnectionConfiguration = _configuration;
        configurationService.SaveToFile(existingConfiguration, ConfigurationFilePath);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
