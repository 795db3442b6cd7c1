/*
 * Shows the input device configurations using the shared IoDeviceSettingsViewModel and adds a
 * connection test for the selected one. The test runs while a progress dialog is shown, and
 * success is reported in an info dialog. Editing uses the input-specific dialog view model.
 */
using Privenex.Application.Requests.Devices.Services;
using Privenex.Infrastructure;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Prism.Commands;

namespace MideNia.Outputs.ViewModels
{
    public class InputSettingsViewModel : IoDeviceSettingsViewModel<IInputDeviceConfigurationViewModel>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(InputSettingsViewModel));
        private readonly IDialogService _dialogService;

        public InputSettingsViewModel(IInputDeviceConfigurationViewModel[] deviceConfigurations, IDialogService dialogService, IDeviceDetectionService detectionService) : base(deviceConfigurations, dialogService, detectionService)
        {
            _dialogService = dialogService;
            // ObservesProperty re-evaluates the button whenever SelectedConfiguration raises
            // PropertyChanged, and failures are logged and shown as a TestConnectionFail dialog.
            TestConnectionCommand = new DelegateCommand(() => OnTestConnection().WithLogger(Log, dialogService, Strings.TestConnectionFail), () => CanTestConnection).ObservesProperty(() => SelectedConfiguration);
        }

        public override string Name => Common.Resources.Strings.InputDevices;

        public ICommand TestConnectionCommand { get; }

        /// <summary>
        /// A null selection disables the test button; ObservesProperty in the constructor keeps
        /// this check current.
        /// </summary>
        private bool CanTestConnection => SelectedConfiguration != null;

        protected override EditConfigurationDialogViewModel<IInputDeviceConfigurationViewModel> CreateEditConfigurationDialogViewModel(IInputDeviceConfigurationViewModel deviceConfiguration)
        {
            // Each edit wraps the chosen configuration in the input-specific dialog.
            return new EditInputConfigurationDialogViewModel(deviceConfiguration);
        }

        /// <summary>
        /// Input configurations need no extra step after loading.
        /// </summary>
        protected override void OnDeviceConfigurationLoaded(IInputDeviceConfigurationViewModel deviceConfiguration)
        {
        }

        private async Task OnTestConnection()
        {
            // Executing a DelegateCommand does not itself recheck CanTestConnection, so a null
            // selection is ignored here as well.
            if (SelectedConfiguration == null)
                return;

            // The using block closes the progress dialog once TestConnection finishes or throws. A
            // thrown exception skips the success message and goes to the handler set up in the
            // constructor.
            using (_dialogService.ShowProgressDialog(Strings.Connecting))
                await SelectedConfiguration.TestConnection();

            await _dialogService.ShowInfo(string.Empty, Strings.TestConnectionSuccess);
        }
    }
}
