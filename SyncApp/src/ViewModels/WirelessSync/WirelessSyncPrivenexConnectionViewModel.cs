/*
 * Binds the privenex host name and port to a configuration section and publishes them as a
 * "host:port" end point on the shared connections object. Loading replaces the whole section and
 * always pushes the end point. Saving rereads the shared file and writes the section back.
 */
using System.ComponentModel;
using SyncApp.Common;
using SyncApp.Domain.Configurations.WirelessSync;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services;

namespace SyncApp.ViewModels.WirelessSync;

public class WirelessSyncPrivenexConnectionViewModel : IDevicePrivenexConnectionViewModel, IConfigurableViewModel, INotifyPropertyChanged
{
	private static readonly string ConfigurationFilePath = AppFilePaths.WirelessSyncConfigurationFilePath;

	private readonly AppConnections _appConnections;
	/// <summary>
	/// A default instance until LoadConfiguration replaces it with the section read from file; the
	/// property setters write into it directly.
	/// </summary>
	private WirelessSyncPrivenexConnectionConfiguration _configuration;

	public WirelessSyncPrivenexConnectionViewModel(AppConnections appConnections)
	{
		_appConnections = appConnections;
		_configuration = new WirelessSyncPrivenexConnectionConfiguration();
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	public string HostName
	{
		get => _configuration.HostName;
		set
		{
			// PrivenexEndPoint is pushed only on a real change, but change events are raised on every
			// set so bindings refresh either way.
			if (_configuration.HostName != value)
			{
				_configuration.HostName = value;
				_appConnections.PrivenexEndPoint = EndPoint;
			}

			RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
			RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HostName)));
		}
	}

	public int PortNumber
	{
		get => _configuration.PortNumber;
		set
		{
			if (_configuration.PortNumber != value)
			{
				_configuration.PortNumber = value;
				_appConnections.PrivenexEndPoint = EndPoint;
			}

			RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
			RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PortNumber)));
		}
	}

	/// <summary>
	/// Built from the current values, so host "localhost" and port 5000 give "localhost:5000".
	/// </summary>
	private string EndPoint => $"{HostName}:{PortNumber}";

	public void LoadConfiguration(IConfigurationService configurationService)
	{
		// Replaces the section object wholesale, so values set before loading are lost unless they
		// were saved first.
		var config = configurationService.LoadFromFile<WirelessSyncConfiguration>(ConfigurationFilePath);
		_configuration = config.WirelessSyncPrivenexConnectionConfiguration;
		// Pushed unconditionally, unlike the setters, so the connections object matches the file
		// even when the values are unchanged.
		_appConnections.PrivenexEndPoint = EndPoint;
		RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EndPoint)));
		RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HostName)));
		RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PortNumber)));
	}

	/// <summary>
	/// Reads the file first and replaces only the privenex connection section, so other sections of
	/// the shared file are kept.
	/// </summary>
	public void SaveConfiguration(IConfigurationService configurationService)
	{
		var config = configurationService.LoadFromFile<WirelessSyncConfiguration>(ConfigurationFilePath);
		config.WirelessSyncPrivenexConnectionConfiguration = _configuration;
		configurationService.SaveToFile(config, ConfigurationFilePath);
	}

	protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
	{
		PropertyChanged?.Invoke(this, eventArgs);
	}
}
