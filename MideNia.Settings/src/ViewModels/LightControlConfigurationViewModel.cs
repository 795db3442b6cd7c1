/*
 * Manages the settings for one light controller, chosen by a device index, through mediator
 * requests. Load reads the stored configuration, whether the controller runs, whether its trigger
 * mode can be adjusted and its current light state. ApplyChangesCommand saves and then applies the
 * configuration. Whether or not that succeeds, it then reads the running state and light state
 * back from the device. ChangeLightStateCommand and SetLightStateAsync send LightStateValue to the
 * device and flip it back if the send fails, so the view does not show a state the device never
 * took.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using System.ComponentModel;
using MideNia.Settings.Resources;
using Privenex.WpfUtils.Tasks;
using Utils.Logger;

namespace MideNia.Settings.ViewModels;

public class LightControlConfigurationViewModel : IDeviceConfigurationViewModel, INotifyPropertyChanged
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(LightControlConfigurationViewModel));

    private readonly IMediator _mediator;
    /// <summary>
    /// Sent with every request so that each query and command targets the same controller.
    /// </summary>
    private readonly int _deviceIndex;

    private bool _isActive;
    private bool _isDeviceDetected;
    private bool _runOnApplicationStart;
    private bool _lightStateValue;
    private bool _isTriggerModeAdjustable;
    private string _portName = string.Empty;
    private string _deviceName = string.Empty;
    private TriggerModeDto _triggerMode;
    /// <summary>
    /// Holds the most recent apply run; each apply replaces it and raises PropertyChanged, so the
    /// view tracks the latest run only.
    /// </summary>
    private NotifyTask _applyChangesNotifyTask;

    public LightControlConfigurationViewModel(
        IMediator mediator,
        int deviceIndex
    )
    {
        _mediator = mediator;
        _deviceIndex = deviceIndex;

        ApplyChangesCommand = new DelegateCommand(OnApplyChanges);
        // The command sends whatever LightStateValue holds when it runs. The returned task goes to
        // WithLogger with this class's logger instead of being awaited by the command.
        ChangeLightStateCommand = new DelegateCommand(() => ApplyLightStateChangeAsync().WithLogger(Log!));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value)
            {
                return;
            }

            _isActive = value;
            OnPropertyChanged(nameof(IsActive));
        }
    }

    public bool IsDeviceDetected
    {
        get => _isDeviceDetected;
        private set
        {
            if (_isDeviceDetected == value)
            {
                return;
            }

            _isDeviceDetected = value;
            OnPropertyChanged(nameof(IsDeviceDetected));
        }
    }

    public bool RunOnApplicationStart
    {
        get => _runOnApplicationStart;
        set
        {
            if (_runOnApplicationStart == value)
            {
                return;
            }

            _runOnApplicationStart = value;
            OnPropertyChanged(nameof(RunOnApplicationStart));
        }
    }

    public bool LightStateValue
    {
        get => _lightStateValue;
        set
        {
            if (_lightStateValue == value)
            {
                return;
            }

            _lightStateValue = value;
            OnPropertyChanged(nameof(LightStateValue));
        }
    }

    public bool IsTriggerModeAdjustable
    {
        get => _isTriggerModeAdjustable;
        private set
        {
            if (_isTriggerModeAdjustable == value)
            {
                return;
            }

            _isTriggerModeAdjustable = value;
            OnPropertyChanged(nameof(IsTriggerModeAdjustable));
        }
    }

    public string PortName
    {
        get => _portName;
        private set
        {
            if (string.Equals(_portName, value, StringComparison.Ordinal))
            {
                return;
            }

            _portName = value;
            OnPropertyChanged(nameof(PortName));
        }
    }

    public string DeviceName
    {
        get => _deviceName;
        private set
        {
            if (string.Equals(_deviceName, value, StringComparison.Ordinal))
            {
                return;
            }

            _deviceName = value;
            OnPropertyChanged(nameof(DeviceName));
        }
    }

    public TriggerModeDto TriggerMode
    {
        get => _triggerMode;
        set
        {
            if (_triggerMode == value)
            {
                return;
            }

            _triggerMode = value;
            OnPropertyChanged(nameof(TriggerMode));
        }
    }

    public DetectionDeviceTypeDto DetectionDeviceType
        => DetectionDeviceTypeDto.LightControl;

    public ICommand ApplyChangesCommand { get; }

    public ICommand ChangeLightStateCommand { get; }

    public NotifyTask ApplyChangesNotifyTask
    {
        get => _applyChangesNotifyTask;
        private set
        {
            if (Equals(_applyChangesNotifyTask, value))
            {
                return;
            }

            _applyChangesNotifyTask = value;
            OnPropertyChanged(nameof(ApplyChangesNotifyTask));
        }
    }

    public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
    {
        // Always throws, so code that handles IDeviceConfigurationViewModel in general must not
        // pass device lists to this type.
        throw new NotSupportedException("LightControl does not support changing available devices.");
    }

    public bool IsSupportedByLicense()
        => true;

    /// <summary>
    /// The calls run in sequence: configuration, running state, trigger mode adjustability, then
    /// the light state. The light state comes last and is read from the device, not from the saved
    /// configuration.
    /// </summary>
    public async Task Load()
    {
        var result = await _mediator.Send(
            new LoadLightControlConfiguration(_deviceIndex)
        );

        // An empty or null port means no controller was found. PortName then holds a display
        // placeholder instead, which GetDto does not pass on to save.
        IsDeviceDetected = !string.IsNullOrEmpty(result.PortName);

        // For example, an empty port gives IsDeviceDetected false and PortName "<" +
        // Strings.NotDetected + ">".
        PortName = IsDeviceDetected
            ? result.PortName
            : "<" + Strings.NotDetected + ">";

        DeviceName = result.DeviceName;
        TriggerMode = result.TriggerMode;
        RunOnApplicationStart = result.RunOnApplicationStart;

        var isRunning = await _mediator.Send(
            new IsLightControlRunning(_deviceIndex)
        );

        IsActive = isRunning;

        var isTriggerModeAdjustable = await _mediator.Send(
            new IsTriggerModeAdjustableForLightControl(_deviceIndex)
        );

        IsTriggerModeAdjustable = isTriggerModeAdjustable;

        await UpdateLightStateFromDomain();
    }

    public async Task SaveChanges()
    {
        var lightControlConfiguration = GetDto();

        var request = new SaveLightControlConfiguration(
            lightControlConfiguration,
            _deviceIndex
        );

        await _mediator.Send(request);
    }

    public bool Validate()
        => true;

    /// <summary>
    /// Precondition: IsActive must be true, or it throws before LightStateValue changes. If the
    /// send fails, ApplyLightStateChangeAsync restores the previous value and the exception reaches
    /// the caller.
    /// </summary>
    public async Task SetLightStateAsync(bool state)
    {
        if (!IsActive)
        {
            throw new InvalidOperationException("Cannot toggle light state when the device is not active.");
        }

        LightStateValue = state;

        await ApplyLightStateChangeAsync();
    }

    public LightControlConfigurationDto GetDto()
    {
        var dto = new LightControlConfigurationDto
        {
            PortName = IsDeviceDetected ? PortName : string.Empty,
            DeviceName = DeviceName,
            TriggerMode = TriggerMode,
            RunOnApplicationStart = RunOnApplicationStart,
        };

        return dto;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private async Task UpdateLightStateFromDomain()
    {
        var actualState = await _mediator.Send(new TryToGetStateOfLightControl(_deviceIndex));

        // Comparing with true maps every result except true to off, including a null result from
        // this "try" query.
        LightStateValue = actualState == true;
    }

    private void OnApplyChanges()
    {
        // NotifyTask.Create takes the already started ApplyChangesAsync task, so the work begins
        // here and the property only exposes its progress and outcome.
        ApplyChangesNotifyTask = NotifyTask
            .Create(ApplyChangesAsync())
            .WithLogger(Log!, errorMessage: Strings.FailedToApplyChanges);
    }

    private async Task ApplyChangesAsync()
    {
        // The DTO is captured once so that the save and the apply requests carry the same
        // snapshot.
        var lightControlConfiguration = GetDto();

        try
        {
            await SaveChanges();

            var request = new ApplyLightControlConfiguration(
                lightControlConfiguration,
                _deviceIndex,
                IsActive
            );

            await _mediator.Send(request);

            // This runs after SaveChanges, so the new RunOnApplicationStart value stays in memory
            // until the next save.
            RunOnApplicationStart = IsActive;
        }
        finally
        {
            // The finally block refreshes even after a failed save or apply, so IsActive and
            // LightStateValue match the device. The original exception still propagates to the
            // NotifyTask.
            IsActive = await _mediator.Send(new IsLightControlRunning(_deviceIndex));

            await UpdateLightStateFromDomain();
        }
    }

    private async Task ApplyLightStateChangeAsync()
    {
        try
        {
            await _mediator.Send(new SetStateOfLightControl(LightStateValue, _deviceIndex));
        }
        catch
        {
            // Reverts the optimistic value; for example, turning the light on sets true, a failed
            // send sets it back to false, and the rethrow lets the caller or logger see the error.
            LightStateValue = !LightStateValue;
            throw;
        }
    }
}
