/*
 * Control panel for the master device. It keeps a pulse frequency and a pulse count in a
 * configuration section and uses them to start a measurement. A start first asks the inherited
 * PrivenexCommandExecutor to start measuring, then sends the device a continuous-pulse command. If
 * the device command fails, the measurement is stopped again and the error is rethrown, so
 * IsRunning becomes true only when both steps succeed. The constructor accepts only a
 * WirelessSyncMasterDevice.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SyncApp.Common;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Configurations.WirelessSync;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services;
using SyncApp.Services;
using Serilog;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.ViewModels.WirelessSync;

public class WirelessSyncMasterControlPanelViewModel : WirelessSyncControlPanelViewModelBase
{
    private readonly WirelessSyncMasterDevice _device;
    private static readonly string ConfigurationFilePath = AppFilePaths.WirelessSyncConfigurationFilePath;

    /// <summary>
    /// Starts as a default object so both properties work before LoadConfiguration has run.
    /// </summary>
    private WirelessSyncControlPanelConfiguration _configuration = new();
    public int FrequencyHz
    {
        get => _configuration.FrequencyHz;
        set
        {
            // Equal values return early, so no notification is raised for a no-op set.
            if (FrequencyHz == value) return;
            _configuration.FrequencyHz = value;
            OnPropertyChanged(nameof(FrequencyHz));
        }
    }

    public int PulseCount
    {
        get => _configuration.PulseCount;
        set
        {
            if (PulseCount == value) return;
            _configuration.PulseCount = value;
            OnPropertyChanged(nameof(PulseCount));
        }
    }

    public IAsyncRelayCommand OnClickStartMeasurementCommand { get; }

    public WirelessSyncMasterControlPanelViewModel(ILogger logger, IDialogService dialogService, DeviceErrorHandler deviceErrorHandler, AppConnections appConnections)
        : base(logger, dialogService, deviceErrorHandler, appConnections)
    {
        // Any other device type, or a null device, throws here, so the view model is never built
        // for the wrong hardware.
        _device = appConnections.Device as WirelessSyncMasterDevice
            ?? throw new InvalidOperationException("Device must be a WirelessSyncMasterDevice.");

        // Device name and port are read once here, so the progress and error texts keep the values
        // from construction time.
        OnClickStartMeasurementCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: OnClickStartMeasurement,
            progressMessage: $"Starting measurement on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to start measurement on {_device.Name} [{_device.PortName}]"
        );
    }

    private async Task OnClickStartMeasurement()
    {
        // Both guards return silently, with no error shown, when a measurement is already running
        // or no executor is available.
        if (IsRunning) return;
        if (PrivenexCommandExecutor == null) return;

        // If this start throws, the device command is never sent and IsRunning stays false.
        await PrivenexCommandExecutor.StartMeasurementAsync();

        try
        {
            // True turns continuous pulse mode on, using the current FrequencyHz and PulseCount.
            await _device.ExecuteCommandAsync(new SetPrivenexContinuousPulseMode(true, FrequencyHz, PulseCount));
            IsRunning = true;
        }
        catch
        {
            // Undoes the executor start so it does not keep measuring without pulses. The original
            // exception then goes on to the command's error handling.
            await PrivenexCommandExecutor.StopMeasurementAsync();
            throw;
        }
    }

    public override void LoadConfiguration(IConfigurationService configurationService)
    {
        var deviceConfiguration =
            configurationService.LoadFromFile<WirelessSyncConfiguration>(ConfigurationFilePath);
        // The setters are bypassed here, so both notifications are raised by hand.
        _configuration = deviceConfiguration.WirelessSyncControlPanelConfiguration;
        OnPropertyChanged(nameof(FrequencyHz));
        OnPropertyChanged(nameof(PulseCount));
    }

    public override void SaveConfiguration(IConfigurationService configurationService)
    {
        // Loads the whole file so that only this section is replaced when it is saved.
        var existingConfiguration =
            configurationService.LoadFromFile<WirelessSyncConfiguration>(ConfigurationFilePath);
        existingConfiguration.WirelessSyncControlPanelConfiguration = _configuration;
        configurationService.SaveToFile(existingConfiguration, ConfigurationFilePath);
    }
}
