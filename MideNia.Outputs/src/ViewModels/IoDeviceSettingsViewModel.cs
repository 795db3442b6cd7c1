/*
 * Runs a settings page of device configurations. It keeps every injected configuration but shows
 * only the licensed ones, loads them, detects attached devices and passes the result to each one.
 * OnSelectedAsync fills DeviceConfigurations and SelectedConfiguration, and the edit path acts on
 * what it sets. OnSelectionChangingAsync saves every shown configuration. Editing detects devices
 * of the selected configuration's own type and shows a dialog supplied by the subclass, then
 * either reloads on cancel or executes ApplyChangesCommand.
 */
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Common.Resources;
using MideNia.Settings.ViewModels;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Outputs.ViewModels
{
    public abstract class IoDeviceSettingsViewModel<TDeviceConfigurationViewModel> : ISettingsViewModel, INotifyPropertyChanged
        where TDeviceConfigurationViewModel : class, IDeviceConfigurationViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly TDeviceConfigurationViewModel[] _allDeviceConfigurations;
        private readonly IDeviceDetectionService _detectionService;
        /// <summary>
        /// Starts as an empty array rather than null, so bindings and OnSelectionChangingAsync see
        /// no items before the page is first selected.
        /// </summary>
        private IList<TDeviceConfigurationViewModel> _deviceConfigurations = new TDeviceConfigurationViewModel[0];
        private TDeviceConfigurationViewModel _selectedConfiguration;

        protected IoDeviceSettingsViewModel(TDeviceConfigurationViewModel[] deviceConfigurations,
                                            IDialogService dialogService, IDeviceDetectionService detectionService)
        {
            // GetType returns the concrete subclass, so edit failures are logged under its name.
            var log = LogManager.GetLogger(GetType());

            _dialogService = dialogService;
            _allDeviceConfigurations = deviceConfigurations;
            _detectionService = detectionService;
            TurnDeviceOnOrOffCommand = new DelegateCommand<TDeviceConfigurationViewModel>(OnTurnDeviceOnOrOff);
            EditConfigurationCommand = new DelegateCommand(() => OnEditConfiguration().WithLogger(log, dialogService));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string Name { get; }

        /// <summary>
        /// True if at least one injected configuration is licensed; an empty array gives false.
        /// </summary>
        public bool IsSupportedByLicense()
        {
            return _allDeviceConfigurations.Any(item => item.IsSupportedByLicense());
        }

        public IList<TDeviceConfigurationViewModel> DeviceConfigurations
        {
            get => _deviceConfigurations;
            private set
            {
                if (Equals(_deviceConfigurations, value)) return;
                _deviceConfigurations = value;
                OnPropertyChanged();
            }
        }

        public TDeviceConfigurationViewModel SelectedConfiguration
        {
            get => _selectedConfiguration;
            set
            {
                if (Equals(_selectedConfiguration, value)) return;
                _selectedConfiguration = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand EditConfigurationCommand { get; }
        public DelegateCommand<TDeviceConfigurationViewModel> TurnDeviceOnOrOffCommand { get; }

        public virtual async Task OnSelectedAsync()
        {
            // Filtering runs on every selection, so license changes show up the next time the page
            // opens. The new list is never reference-equal to the old one, so PropertyChanged is
            // always raised.
            DeviceConfigurations = _allDeviceConfigurations.Where(item => item.IsSupportedByLicense()).ToList();
            // Null when no configuration is licensed, and the edit path then does nothing.
            SelectedConfiguration = DeviceConfigurations.FirstOrDefault();

            // Configurations load one after another, each followed by the
            // OnDeviceConfigurationLoaded hook.
            foreach (var config in DeviceConfigurations)
                await ReloadConfiguration(config);

            IReadOnlyList<DeviceInfoDto> detectedDevices;
            // Detection for all three device kinds runs once on a worker thread while a progress
            // dialog shows. The same list is then handed to every configuration.
            using (_dialogService.ShowProgressDialog(Strings.DetectingAvailableDevices))
                detectedDevices =
                    await Task.Run(async () => await _detectionService.GetAvailableDevicesAsync(DetectionDeviceTypeDto.AdvantechInput | DetectionDeviceTypeDto.MccInput | DetectionDeviceTypeDto.ComPortDevice));

            foreach (var config in DeviceConfigurations)
                config.UpdateAvailableDevices(detectedDevices);
        }


        /// <summary>
        /// Saves run in list order; if one throws, the later ones are not saved.
        /// </summary>
        public async Task OnSelectionChangingAsync()
        {
            foreach (var deviceConfigurationViewModel in DeviceConfigurations)
                await deviceConfigurationViewModel.SaveChanges();
        }

        private async Task ReloadConfiguration(TDeviceConfigurationViewModel deviceConfiguration)
        {
            await deviceConfiguration.Load();
            OnDeviceConfigurationLoaded(deviceConfiguration);
        }

        private async Task OnEditConfiguration()
        {
            var config = SelectedConfiguration;
            if (config == null)
                return;

            // Configurations whose type is None skip detection but still receive this empty list.
            IReadOnlyList<DeviceInfoDto> detectedDevices = new DeviceInfoDto[0];
            if (config.DetectionDeviceType != DetectionDeviceTypeDto.None)
                using (_dialogService.ShowProgressDialog(Strings.DetectingAvailableDevices))
                    detectedDevices =
                        await Task.Run(async () =>
                            await _detectionService.GetAvailableDevicesAsync(config.DetectionDeviceType));

            config.UpdateAvailableDevices(detectedDevices);

            var settings = new DialogSettings { OkButtonText = Common.Resources.Strings.Apply };
            var dialogVm = CreateEditConfigurationDialogViewModel(config);
            // A negative dialog result discards the edits by loading the configuration again. Any
            // other result applies the changes, but only when ApplyChangesCommand can execute.
            if ((await _dialogService.ShowCustomDialog(dialogVm, settings)).IsNegative())
                await ReloadConfiguration(config);
            else if (config.ApplyChangesCommand.CanExecute(null))
                config.ApplyChangesCommand.Execute(null);
        }

        /// <summary>
        /// The one apply command serves for switching a device both on and off, because it acts
        /// only on the configuration it is given.
        /// </summary>
        private static void OnTurnDeviceOnOrOff(TDeviceConfigurationViewModel deviceConfiguration)
        {
            if (deviceConfiguration.ApplyChangesCommand.CanExecute(null))
                deviceConfiguration.ApplyChangesCommand.Execute(null);
        }

        protected abstract EditConfigurationDialogViewModel<TDeviceConfigurationViewModel>
            CreateEditConfigurationDialogViewModel(TDeviceConfigurationViewModel deviceConfiguration);

        protected abstract void OnDeviceConfigurationLoaded(TDeviceConfigurationViewModel deviceConfiguration);

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
