/*
 * Settings page for output device configurations that flags start failures only on the first
 * selection. While _errorFlagsInitialized is false, each loaded configuration that should run on
 * application start but is not active is marked as failed. After the first OnSelectedAsync
 * finishes, later loads no longer set the flag.
 */
using System.Threading.Tasks;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.Application.Requests.Devices.Services;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Outputs.ViewModels
{
    public class OutputSettingsViewModel : IoDeviceSettingsViewModel<IOutputDeviceConfigurationViewModel>
    {
        private bool _errorFlagsInitialized;

        public OutputSettingsViewModel(
            IOutputDeviceConfigurationViewModel[] deviceConfigurations,
            IDialogService dialogService,
            IDeviceDetectionService detectionService) : base(deviceConfigurations, dialogService, detectionService)
        {
        }

        public override string Name => Strings.OutputDevices;

        public override async Task OnSelectedAsync()
        {
            await base.OnSelectedAsync();
            // Set only after the base selection completes, so configurations loaded during that
            // first pass are still checked.
            _errorFlagsInitialized = true;
        }

        protected override EditConfigurationDialogViewModel<IOutputDeviceConfigurationViewModel>
            CreateEditConfigurationDialogViewModel(IOutputDeviceConfigurationViewModel deviceConfiguration) => 
            new EditOutputConfigurationDialogViewModel(deviceConfiguration);

        protected override void OnDeviceConfigurationLoaded(IOutputDeviceConfigurationViewModel deviceConfiguration)
        {
            // Example: RunOnApplicationStart true and IsActive false on the first load marks the
            // device as failed; if IsActive is true, or the device is not set to start, nothing
            // changes.
            if(!_errorFlagsInitialized && !deviceConfiguration.IsActive && deviceConfiguration.RunOnApplicationStart)
            {
                deviceConfiguration.FailedOnApplicationStart = true;
            }
        }
    }
}
