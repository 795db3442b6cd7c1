/*
 * Drives the Synchron device's trigger panel. The user's voltage range, camera frame rate and
 * function mode are kept in a configuration object that is loaded from and saved to a shared file.
 * These settings are sent to the device at start, and again on each change while IsRunning is
 * true. Each device call runs through an async command that shows progress and passes
 * communication errors to the device error handler. Frequency events from the device update
 * DetectedFrequency on the UI thread and are forwarded to a connected TCP client. An out-of-range
 * event either stops triggering or switches to Frequency mode, and the first later in-range
 * frequency restores the earlier mode.
 */
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Nito.Mvvm;
using Serilog;
using SyncApp.Common;
using SyncApp.Domain.Commands.Synchron;
using SyncApp.Domain.Commands.Synchron.Parameters;
using SyncApp.Domain.Configurations.Synchron;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Extensions;
using SyncApp.Domain.Services;
using SyncApp.Domain.Services.Connections;
using SyncApp.Resources;
using SyncApp.Services;
using SyncApp.Views.Synchron;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.ViewModels.Synchron;

public class SynchronControlPanelViewModel : DeviceControlPanelViewModelBase
{
    /// <summary>
    /// The file is shared with other configuration sections, which is why SaveConfiguration reads
    /// it before writing.
    /// </summary>
    private static readonly string ConfigurationFilePath = AppFilePaths.SynchronConfigurationFilePath;
    
    private readonly ILogger _logger;
    private readonly AppConnections _appConnections;
    private readonly SynchronDevice _device;
    private ISynchronControlPanelView? _synchronControlPanelView;
    /// <summary>
    /// Last frequency reported by the device; reset to 0 when triggering stops.
    /// </summary>
    private float _detectedFrequency;
    /// <summary>
    /// Set when a frequency overflow switched the mode to Frequency, so the next in-range
    /// frequency can switch back to _functionModeBeforeOverflow.
    /// </summary>
    private bool _shouldRestoreFunctionModeAfterOverflow;
    /// <summary>
    /// Captured only on the first overflow of a run, so a second overflow while already in
    /// Frequency mode does not overwrite the mode to restore.
    /// </summary>
    private SynchronFunctionMode _functionModeBeforeOverflow;

    /// <summary>
    /// Null when the privenex connection is not a TcpServerConnection, in which case no frequency is
    /// forwarded.
    /// </summary>
    private TcpServerConnection? TcpServer => _appConnections.PrivenexConnection as TcpServerConnection;

    /// <summary>
    /// Reuses OnClickStopTriggering but reports a warning on success, so the user learns why
    /// triggering ended.
    /// </summary>
    private IAsyncRelayCommand StopTriggeringOnFrequencyOutOfRangeDetectedCommand { get; }
    /// <summary>
    /// These three push a single setting while triggering runs; each builds its device command when
    /// executed, so it sends the value current at that moment, not at construction.
    /// </summary>
    private IAsyncRelayCommand SetVoltageRangeCommand { get; }
    private IAsyncRelayCommand SetCameraFrameRateCommand { get; }
    private IAsyncRelayCommand SetFunctionModeCommand { get; }

    /// <summary>
    /// Stored in the configuration immediately; while stopped, the device gets it only at the next
    /// start.
    /// </summary>
    public SynchronVoltageRange SelectedVoltageRange
    {
        get => _configuration.VoltageRange;
        set
        {
            if (SelectedVoltageRange == value) return;
            
            _configuration.VoltageRange = value;

            if (IsRunning)
            {
                // NotifyTask.Create lets the setter return at once, while the command itself
                // reports progress and errors.
                NotifyTask.Create(SetVoltageRangeCommand.ExecuteAsync(null));
            }
            
            OnPropertyChanged();
        }
    }

    public int CameraFps
    {
        get => _configuration.CameraFps;
        set
        {
            if (CameraFps == value) return;
            
            _configuration.CameraFps = value;

            if (IsRunning)
            {
                NotifyTask.Create(SetCameraFrameRateCommand.ExecuteAsync(null));
            }
            
            // CameraFps is the threshold in IsCameraOverTriggered, so that binding must refresh
            // too.
            OnPropertyChanged(nameof(IsCameraOverTriggered));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True when the trigger rate exceeds the camera frame rate, only while running and only in the
    /// counting modes (peak, valley and zero-crossing); Strobe, Frequency and Time always give
    /// false. The trigger rate is the detected frequency divided by n, e.g. 120 Hz with n = 2 gives
    /// 60 triggers/s, which with CameraFps = 50 yields true and with 60 yields false.
    /// </summary>
    public bool IsCameraOverTriggered
    {
        get
        {
            if (!IsRunning 
                || SelectedFunctionMode is SynchronFunctionMode.Strobe 
                    or SynchronFunctionMode.Frequency 
                    or SynchronFunctionMode.Time) return false;
                
            return (DetectedFrequency / SelectedFunctionModeValue) > CameraFps;
        }
    }

    public SynchronFunctionMode SelectedFunctionMode
    {
        get => _configuration.FunctionMode;
        set
        {
            if (SelectedFunctionMode == value) return;
            
            _configuration.FunctionMode = value;

            if (IsRunning)
            {
                // Goes through TrySetFunctionModeAsync so a mode change is not sent while a
                // previous send is still running.
                NotifyTask.Create(TrySetFunctionModeAsync());
            }
            
            OnPropertyChanged(nameof(IsCameraOverTriggered));
            OnPropertyChanged(nameof(SelectedFunctionModeConfig));
            OnPropertyChanged(nameof(SelectedFunctionModeValue));
            OnPropertyChanged(nameof(IsEnableKeepTriggeringOnFrequencyOverflowCheckBox));
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Indexer lookup: a mode with no entry in Configs throws KeyNotFoundException.
    /// </summary>
    public SynchronFunctionModeConfig SelectedFunctionModeConfig =>
        SynchronFunctionModeConfigProvider.Configs[SelectedFunctionMode];

    /// <summary>
    /// Each mode keeps its own stored value, so switching modes shows that mode's last value
    /// instead of carrying one number across. Modes not listed throw InvalidEnumArgumentException
    /// in both getter and setter.
    /// </summary>
    public double SelectedFunctionModeValue
    {
        get => SelectedFunctionMode switch
        {
            SynchronFunctionMode.Peak => _configuration.PeakNth,
            SynchronFunctionMode.Valley => _configuration.ValleyNth,
            SynchronFunctionMode.PeakValley => _configuration.PeakValleyNth,
            SynchronFunctionMode.Strobe => _configuration.StrobePointsPerPeriod,
            SynchronFunctionMode.Frequency => _configuration.FrequencyHz,
            SynchronFunctionMode.Time => _configuration.TimeS,
            SynchronFunctionMode.ZeroCrossingRising => _configuration.ZeroCrossingRisingNth,
            SynchronFunctionMode.ZeroCrossingFalling => _configuration.ZeroCrossingFallingNth,
            SynchronFunctionMode.ZeroCrossingBoth => _configuration.ZeroCrossingBothNth,
            _ => throw new InvalidEnumArgumentException(nameof(SelectedFunctionMode), (int)SelectedFunctionMode, typeof(SynchronFunctionMode))
        };
        set
        {
            if (SelectedFunctionModeValue == value) return;
            
            // Counted modes truncate toward zero, e.g. 2.9 is stored as 2; only Frequency and Time
            // keep the fractional part. The equality check above compares before truncation, so
            // 2.9 over a stored 2 still writes and re-notifies.
            switch (SelectedFunctionMode)
            {
                case SynchronFunctionMode.Peak:
                    _configuration.PeakNth = (int)value;
                    break;
                case SynchronFunctionMode.Valley:
                    _configuration.ValleyNth = (int)value;
                    break;
                case SynchronFunctionMode.PeakValley:
                    _configuration.PeakValleyNth = (int)value;
                    break;
                case SynchronFunctionMode.Strobe:
                    _configuration.StrobePointsPerPeriod = (int)value;
                    break;
                case SynchronFunctionMode.Frequency:
                    _configuration.FrequencyHz = value; 
                    break;
                case SynchronFunctionMode.Time:
                    _configuration.TimeS = value; 
                    break;
                case SynchronFunctionMode.ZeroCrossingRising:
                    _configuration.ZeroCrossingRisingNth = (int)value;
                    break;
                case SynchronFunctionMode.ZeroCrossingFalling:
                    _configuration.ZeroCrossingFallingNth = (int)value;
                    break;
                case SynchronFunctionMode.ZeroCrossingBoth:
                    _configuration.ZeroCrossingBothNth = (int)value;
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(SelectedFunctionMode), (int)SelectedFunctionMode, typeof(SynchronFunctionMode));
            }

            // Sent only while running; otherwise OnClickStartTriggering sends it with the other
            // settings.
            if (IsRunning)
            {
                NotifyTask.Create(TrySetFunctionModeAsync());
            }
            
            OnPropertyChanged(nameof(IsCameraOverTriggered));
            // Raising the change lets the bound editor reread the stored, possibly truncated
            // value.
            OnPropertyChanged(nameof(SelectedFunctionModeValue));
        }
    }
    
    /// <summary>
    /// Disables the keep-triggering option in Frequency and Time modes; the stored flag itself is
    /// left unchanged.
    /// </summary>
    public bool IsEnableKeepTriggeringOnFrequencyOverflowCheckBox =>
        SelectedFunctionMode != SynchronFunctionMode.Frequency &&
        SelectedFunctionMode != SynchronFunctionMode.Time;

    /// <summary>
    /// Read by OnFrequencyOutOfRangeDetected to choose between switching to Frequency mode and
    /// stopping triggering.
    /// </summary>
    public bool KeepTriggeringOnFrequencyOverflow
    {
        get => _configuration.KeepTriggeringOnFrequencyOverflow;
        set
        {
            if (KeepTriggeringOnFrequencyOverflow == value) return;
            
            _configuration.KeepTriggeringOnFrequencyOverflow = value;
            
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set on the UI thread by OnFrequencyDetected and reset to 0 by OnClickStopTriggering.
    /// </summary>
    public float DetectedFrequency
    {
        get => _detectedFrequency;
        set
        {
            if (_detectedFrequency == value) return;
            
            _detectedFrequency = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsCameraOverTriggered));
        }
    }

    public IAsyncRelayCommand OnClickStartTriggeringCommand { get; }
    public IAsyncRelayCommand OnClickStopTriggeringCommand { get; }
    
    /// <remarks>
    /// Default configuration that will be overridden by serialized configuration file data.
    /// </remarks>
    private SynchronControlPanelConfiguration _configuration = new();

    /// <summary>
    /// Throws InvalidOperationException unless the connection's device is a SynchronDevice. The two
    /// device event handlers subscribed here stay attached until DetachDevice.
    /// </summary>
    public SynchronControlPanelViewModel(
        ILogger logger, IDialogService dialogService,
        DeviceErrorHandler deviceErrorHandler,
        AppConnections appConnections
    )
    {
        _logger = logger;
        _appConnections = appConnections;
        _device = appConnections.Device as SynchronDevice ??
                  throw new InvalidOperationException("Device must be a SynchronDevice.");
        
        _device.FrequencyDetected += OnFrequencyDetected;
        _device.FrequencyOutOfRangeDetected += OnFrequencyOutOfRangeDetected;
        
        // All commands share the same error path: a failed device call is passed to the device
        // error handler with this device.
        OnClickStartTriggeringCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            OnClickStartTriggering,
            progressMessage: $"Starting triggering on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to start triggering on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );

        OnClickStopTriggeringCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            OnClickStopTriggering,
            progressMessage: $"Stopping triggering on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to stop triggering on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );

        StopTriggeringOnFrequencyOutOfRangeDetectedCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            OnClickStopTriggering,
            progressMessage:
            $"Stopping triggering on {_device.Name} [{_device.PortName}] " +
            $"due to input signal frequency exceeded the supported range",
            successTitle: Strings.Warning,
            successMessage:
            $"{_device.Name} [{_device.PortName}] triggering stopped " + 
            $"because the input signal frequency exceeded the supported range (5–200 Hz)",
            errorMessage: $"Failed to stop triggering on {_device.Name} [{_device.PortName}] "
                            + $"after input signal frequency exceeded the supported range",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );
        
        SetVoltageRangeCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            () => _device.ExecuteCommandAsync(new SetVoltageRange(SelectedVoltageRange)),
            progressMessage: $"Setting voltage range on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to set voltage range on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );

        SetCameraFrameRateCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            () => _device.ExecuteCommandAsync(new SetCameraFrameRate(CameraFps)),
            progressMessage: $"Setting camera frame rate on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to set camera frame rate on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );

        SetFunctionModeCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            () => _device.ExecuteCommandAsync(GetFunctionModeCommand()),
            progressMessage: $"Setting function mode on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to set function mode on {_device.Name} [{_device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(_device)
        );
    }

    /// <summary>
    /// Must be called before any out-of-range event with KeepTriggeringOnFrequencyOverflow on, or
    /// the handler throws InvalidOperationException on the UI thread.
    /// </summary>
    public void SetSynchronControlPanelView(ISynchronControlPanelView synchronControlPanelView)
    {
        _synchronControlPanelView = synchronControlPanelView;
    }
    
    /// <summary>
    /// Sends voltage range, frame rate and function mode in that order, each awaited; if one
    /// throws, the rest are not sent and IsRunning stays false, so the property setters keep
    /// storing changes without pushing them.
    /// </summary>
    private async Task OnClickStartTriggering()
    {
        if (IsRunning) return;
        
        await _device.ExecuteCommandAsync(new SetVoltageRange(SelectedVoltageRange));
        await _device.ExecuteCommandAsync(new SetCameraFrameRate(CameraFps));
        await _device.ExecuteCommandAsync(GetFunctionModeCommand());
        
        IsRunning = true;
    }

    /// <summary>
    /// The finally block clears the displayed frequency and IsRunning even when shutdown throws;
    /// the exception still reaches the command's error handling.
    /// </summary>
    private async Task OnClickStopTriggering()
    {
        if (!IsRunning) return;

        try
        {
            await _device.ShutdownAsync();
        }
        finally
        {
            DetectedFrequency = default;
            IsRunning = default;
        }
    }

    /// <summary>
    /// Skips when a send is already in flight; the configuration already holds the newer value,
    /// which the device receives on the next mode or value change or the next start.
    /// </summary>
    private async Task TrySetFunctionModeAsync()
    {
        if (SetFunctionModeCommand.IsRunning) return;
        
        await SetFunctionModeCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Maps the current mode and its stored value to the device command; integer modes cast the
    /// value, Frequency and Time pass it as a double.
    /// </summary>
    private ISynchronCommand GetFunctionModeCommand()
    {
        return SelectedFunctionMode switch
        {
            SynchronFunctionMode.Peak =>
                new SetPositivePeakMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.Valley =>
                new SetNegativePeakMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.PeakValley =>
                new SetDoublePeakMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.Strobe =>
                new SetStrobeMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.Frequency =>
                new SetFrequencyMode(SelectedFunctionModeValue),
            SynchronFunctionMode.Time =>
                new SetTimeMode(SelectedFunctionModeValue),
            SynchronFunctionMode.ZeroCrossingRising =>
                new SetZeroCrossingRisingMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.ZeroCrossingFalling =>
                new SetZeroCrossingFallingMode((int)SelectedFunctionModeValue),
            SynchronFunctionMode.ZeroCrossingBoth =>
                new SetZeroCrossingBothMode((int)SelectedFunctionModeValue),
            _ => throw new ArgumentOutOfRangeException(nameof(SelectedFunctionMode),
                $"Unsupported mode: {SelectedFunctionMode}")
        };
    }

    /// <summary>
    /// Dispatcher.Invoke blocks the raising thread until the UI update finishes, so
    /// DetectedFrequency and the restore check run on the UI thread before the TCP send is queued.
    /// </summary>
    private void OnFrequencyDetected(object? sender, float frequency)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            DetectedFrequency = frequency;
            
            // Bounds are exclusive: a frequency equal to either limit counts as out of range and
            // does not restore the mode.
            bool isFrequencyInRange = frequency > SynchronDevice.MinOperationalFrequencyHz && frequency < SynchronDevice.MaxOperationalFrequencyHz;
            
            if (!_shouldRestoreFunctionModeAfterOverflow || !isFrequencyInRange) return;
            
            // The flag is cleared before the mode setter runs; while running, that setter pushes
            // the restored mode to the device.
            _shouldRestoreFunctionModeAfterOverflow = false;
            SelectedFunctionMode = _functionModeBeforeOverflow;
        });
        
        // Queued on the thread pool and not awaited, so a slow client does not hold up the device
        // event; SendFrequencyOverTcp catches its own exceptions.
        Task.Run(() => SendFrequencyOverTcp(frequency));
    }
    
    /// <summary>
    /// Uses BeginInvoke, so the device thread does not wait for the mode switch or the stop
    /// command.
    /// </summary>
    private void OnFrequencyOutOfRangeDetected(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            if (KeepTriggeringOnFrequencyOverflow)
            {
                if (!_shouldRestoreFunctionModeAfterOverflow)
                {
                    _functionModeBeforeOverflow = SelectedFunctionMode;
                }
                _shouldRestoreFunctionModeAfterOverflow = true;
                // Frequency mode is set to CameraFps, e.g. 60 fps gives SetFrequencyMode(60) once
                // the mode setter pushes it. This write goes straight to the configuration, so it
                // replaces the stored FrequencyHz and is what gets saved. If the mode is already
                // Frequency, the setter returns early and nothing new is sent.
                _configuration.FrequencyHz = CameraFps;
                SelectedFunctionMode = SynchronFunctionMode.Frequency;
                
                if (_synchronControlPanelView == null)
                {
                    throw new InvalidOperationException(
                        "Logic error - SetSynchronControlPanelView() must be called before.");
                }
                
                string warningMessage =
                    $"{_device.Name} [{_device.PortName}] triggering changed " +
                    $"to {SynchronFunctionMode.Frequency.GetDescription()} mode " +
                    $"because the input signal frequency exceeded the supported range (5-200 Hz)";
                
                _synchronControlPanelView.EnqueueMessageIgnoreDuplicates(warningMessage);
            }
            else
            {
                // Without the keep option, triggering is stopped and the command shows the warning
                // on success.
                NotifyTask.Create(StopTriggeringOnFrequencyOutOfRangeDetectedCommand.ExecuteAsync(null));
            }
        });
    }
    
    private async Task SendFrequencyOverTcp(float frequency)
    {
        // TcpServer is re-evaluated on each read, so a null server or one without an open
        // connection and client ends the send quietly.
        if(TcpServer is not { IsOpen: true, HasClient: true }) return;
        try
        {
            // Interpolation formats with the current culture, so 49.5 may be sent as 49,5
            // depending on regional settings.
            await TcpServer.SendAsync($"{frequency}");
        }
        catch (Exception e)
        {
            // Failures are logged as warnings and not rethrown, so the unobserved Task.Run task
            // does not fault.
            _logger.Warning(e, "Failed to send frequency over TCP server on {EndPoint:l}.", TcpServer.EndPoint);
        }
    }

    /// <summary>
    /// Clears IsRunning without a device shutdown and unsubscribes both handlers, so no further
    /// frequency events reach this instance.
    /// </summary>
    public override void DetachDevice()
    {
        IsRunning = false;
        _device.FrequencyDetected -= OnFrequencyDetected;
        _device.FrequencyOutOfRangeDetected -= OnFrequencyOutOfRangeDetected;
    }

    #region Serialization

    /// <summary>
    /// Replaces the whole configuration object; nothing is sent to the device here, even while
    /// running.
    /// </summary>
    public override void LoadConfiguration(IConfigurationService configurationService)
    {
        var serialized = configurationService.LoadFromFile<SynchronConfiguration>(ConfigurationFilePath);
        
        _configuration = serialized.SynchronControlPanelConfiguration;
        // Every bound value comes from the replaced configuration, so all of them are refreshed.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Reads the current file and replaces only the control panel section, so other sections stored
    /// in the same file are kept.
    /// </summary>
    public override void SaveConfiguration(IConfigurationService configurationService)
    {
        var existedSerialized = configurationService.LoadFromFile<SynchronConfiguration>(ConfigurationFilePath);

        existedSerialized.SynchronControlPanelConfiguration = _configuration;
        
        configurationService.SaveToFile(existedSerialized, ConfigurationFilePath);
    }

    #endregion
}
