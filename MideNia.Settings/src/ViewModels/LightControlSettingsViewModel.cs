/*
 * Loads, edits and saves light-control settings: two wait times plus one configuration view model
 * per detected device. Selecting the page reads the wait times through the mediator and then runs
 * device detection. Detection asks the mediator for a device count and builds and loads a
 * configuration view model for each index. Leaving the page saves the wait times and every
 * configuration's DTO in one request, then switches off the lights of active configurations.
 * Configurations is always replaced as a whole list, never changed in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using MideNia.Settings.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using PropertyChanged;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Settings.ViewModels;

[AddINotifyPropertyChangedInterface]
public class LightControlSettingsViewModel : ISettingsViewModel
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(LightControlSettingsViewModel));
    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;

    public LightControlSettingsViewModel(IMediator mediator, IDialogService dialogService)
    {
        _mediator = mediator;
        _dialogService = dialogService;
        Configurations = [];
        // The command starts the async work without awaiting it; the returned task is handed to
        // WithLogger together with Log and the dialog service.
        DetectDevicesCommand = new DelegateCommand(() => DetectDevicesAsync().WithLogger(Log, dialogService));
        // Prism re-checks whether this command can execute whenever AnyUnavailableDevicesDetected
        // raises a property change.
        DeleteUnavailableDevicesCommand = new DelegateCommand(() => DeleteUnavailableDevicesAsync().WithLogger(Log, dialogService))
            .ObservesCanExecute(() => AnyUnavailableDevicesDetected);
    }

    public ICommand DetectDevicesCommand { get; }

    public ICommand DeleteUnavailableDevicesCommand { get; }

    public IReadOnlyList<LightControlConfigurationViewModel> Configurations { get; private set; }

    public double WaitTimeWithManualShutterMs { get; set; }

    public double WaitTimeWithAutoShutterMs { get; set; }

    /// <summary>
    /// Set after each detection when any loaded configuration reports its device as not detected;
    /// cleared on selection and after unavailable devices are removed.
    /// </summary>
    private bool AnyUnavailableDevicesDetected { get; set; }

    public string Name
    {
        get { return Strings.LightControl; }
    }

    public bool IsSupportedByLicense()
    {
        return true;
    }

    public async Task OnSelectedAsync()
    {
        // Cleared before the awaits so the delete command stays disabled until detection has
        // finished and set the flag again.
        AnyUnavailableDevicesDetected = false;
        var settings = await _mediator.Send(new GetLightControlSettings());
        WaitTimeWithManualShutterMs = settings.WaitBeforeStartWithManualShutterMs;
        WaitTimeWithAutoShutterMs = settings.WaitBeforeStartWithAutoShutterMs;
        await DetectDevicesAsync();
    }

    public async Task OnSelectionChangingAsync()
    {
        // Settings are saved before any light is turned off; each light switch-off is then awaited
        // in turn.
        await SaveLightControlSettings();
        // Turn lights off.
        foreach(var configuration in Configurations)
            if(configuration.IsActive)
                await configuration.SetLightStateAsync(false);
    }

    private async Task SaveLightControlSettings()
    {
        var settings = new LightControlSettingsDto
        {
            WaitBeforeStartWithManualShutterMs = WaitTimeWithManualShutterMs,
            WaitBeforeStartWithAutoShutterMs = WaitTimeWithAutoShutterMs
        };
        // DTOs come from the current list, so after unavailable devices are removed only detected
        // devices are saved.
        var configs = Configurations.Select(c => c.GetDto()).ToList();
        await _mediator.Send(new SaveLightControlSettings(settings, configs));
    }

    private async Task DetectDevicesAsync()
    {
        // Configurations are collected in a local list and assigned only after every Load has
        // finished, so a failing Load leaves the previous list in place.
        List<LightControlConfigurationViewModel> configurations = [];
        // The using block disposes the progress dialog when detection ends, including when a
        // request or Load throws.
        using(_dialogService.ShowProgressDialog(Strings.DetectingDevices, true))
        {
            // The request returns a count, and each index from zero to count minus one gets its
            // own view model; a count of 3 gives indices 0, 1 and 2, and a count of 0 gives an
            // empty list.
            var configCount = await _mediator.Send(new DetectAndRestoreLightControlDevices());
            for(var deviceIndex = 0; deviceIndex < configCount; deviceIndex++)
            {
                var vm = new LightControlConfigurationViewModel(_mediator, deviceIndex);
                await vm.Load();
                configurations.Add(vm);
            }
        }

        Configurations = configurations;
        // Enables the delete command as soon as even one configuration lacks its device.
        AnyUnavailableDevicesDetected = Configurations.Any(c => !c.IsDeviceDetected);
    }

    private async Task DeleteUnavailableDevicesAsync()
    {
        var result = await _dialogService.ShowQuestion(Strings.RemoveUnavailableDevices,
            Strings.RemoveUnavailableDevicesQuestion);
        // On a negative answer nothing is removed and nothing is saved.
        if(result.IsNegative())
            return;
        // Only configurations whose device was detected are kept. The flag is then false because
        // none of the remaining configurations is missing its device.
        Configurations = Configurations.Where(c => c.IsDeviceDetected).ToList();
        AnyUnavailableDevicesDetected = false;
        // Saving right away makes the removal persist without waiting for the page to be left.
        await SaveLightControlSettings();
    }
}
