/*
 * Finds light-control and output devices and shows one configuration view model for each kind
 * found, running detection each time Prism navigates to the page. Light devices are restored and
 * counted through the mediator, then loaded one view model per index. Output devices are found
 * with one combined detection request covering every licensed output configuration. Detection
 * errors are logged and published, and they do not stop the devices that were found from being
 * shown. On navigating away, every shown configuration saves its changes, active light sources are
 * switched off, and the list is cleared.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.DataTypes;
using MideNia.Common.Resources;
using SettingsStrings = MideNia.Settings.Resources.Strings;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using MediatR;
using PropertyChanged;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalriNor.Types.Geometry;
using Nito.Mvvm;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Settings.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class DeviceSelectionPageViewModel : IDeviceSelectionPageViewModel
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IDeviceDetectionService _deviceDetectionService;
        /// <summary>
        /// Only output configurations allowed by the license are kept here. This list, built once
        /// in the constructor, decides which device types are queried and shown.
        /// </summary>
        private readonly IReadOnlyList<IOutputDeviceConfigurationViewModel> _outputDeviceConfigurations;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DeviceSelectionPageViewModel));

        public DeviceSelectionPageViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IRegionManager regionManager,
            IDeviceDetectionService deviceDetectionService,
            IAdvantechOutputConfigurationViewModel advantechOutputConfiguration,
            IPulseGenOutputConfigurationViewModel pulseGenOutputConfiguration)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _deviceDetectionService = deviceDetectionService;

            List<IOutputDeviceConfigurationViewModel> outputDeviceConfigs = new List<IOutputDeviceConfigurationViewModel>();

            if (advantechOutputConfiguration.IsSupportedByLicense())
            {
                outputDeviceConfigs.Add(advantechOutputConfiguration);
            }

            if (pulseGenOutputConfiguration.IsSupportedByLicense())
            {
                // The PulseGen connection UI has its port parameters and refresh button hidden on
                // this page.
                pulseGenOutputConfiguration.ConnectionOptions.ShowPortParameters = false;
                pulseGenOutputConfiguration.ConnectionOptions.ShowRefreshButton = false;
                outputDeviceConfigs.Add(pulseGenOutputConfiguration);
            }

            _outputDeviceConfigurations = outputDeviceConfigs;

            DetectDevicesCommand = new DelegateCommand(DetectDevices);
            GoToHomeCommand = new DelegateCommand(() => regionManager.RequestNavigate("MainContent", MainContentNames.HomePage));
        }

        void DetectDevices()
        {
            // Detection runs without being awaited. Failures are logged with the localized
            // DetectDevicesFailed text instead of being thrown to the command caller.
            NotifyTask task = NotifyTask.Create(DetectDevicesAsync());
            task.WithLogger(Log, Strings.DetectDevicesFailed);
        }
        
        public IReadOnlyList<IDeviceConfigurationViewModel> DeviceConfigurations { get; private set; } = Array.Empty<IDeviceConfigurationViewModel>();
        public ICommand DetectDevicesCommand { get; }
        public ICommand GoToHomeCommand { get; }
        
        public void OnNavigatedTo(NavigationContext navigationContext) => DetectDevices();

        /// <summary>
        /// Returning true tells Prism to reuse this instance on every navigation here, so
        /// OnNavigatedTo runs detection again each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Declared async void as a navigation handler, so every exception is caught here. Saving
        /// is done one configuration at a time, so a failure stops the later saves, skips the light
        /// shutdown and leaves the list in place.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                foreach (IDeviceConfigurationViewModel deviceConfiguration in DeviceConfigurations)
                {
                    await deviceConfiguration.SaveChanges();
                }

                // turn off light sources
                foreach (LightControlConfigurationViewModel lightControlConfiguration in DeviceConfigurations.OfType<LightControlConfigurationViewModel>())
                {
                    if (lightControlConfiguration.IsActive)
                    {
                        await lightControlConfiguration.SetLightStateAsync(false);
                    }
                }

                DeviceConfigurations = Array.Empty<IDeviceConfigurationViewModel>();
            }
            catch (Exception e)
            {
                Log.Error(e);
                EventNotifier.Publish(new GenericErrorNotification(e.Message));
            }
        }

        private async Task DetectDevicesAsync()
        {
            // Clears the list first so the old devices disappear while detection is running.
            DeviceConfigurations = Array.Empty<IDeviceConfigurationViewModel>();

            // The progress dialog is disposed when the using block ends, including when detection
            // throws.
            using (_dialogService.ShowProgressDialog(SettingsStrings.DetectingDevices, true))
            {
                IReadOnlyList<IDeviceConfigurationViewModel> lightControlConfigs = await DetectLightDevices();
                IReadOnlyList<IDeviceConfigurationViewModel> avaliableOutputConfigs = await DetectOutputDevices();

                // Light-control configurations come first in the shown list, followed by output
                // configurations.
                DeviceConfigurations = lightControlConfigs
                    .Concat(avaliableOutputConfigs)
                    .ToArray();
            }
        }

        async Task<IReadOnlyList<IDeviceConfigurationViewModel>> DetectLightDevices()
        {
            List<LightControlConfigurationViewModel> lightConfigurations = new List<LightControlConfigurationViewModel>();

            // restore devices
            int configCount = await _mediator.Send(new DetectAndRestoreLightControlDevices());
            // The restore command returns only a count, and each device is then addressed by its
            // index from 0 to count - 1. Each view model is loaded before the next one is created.
            for (int deviceIndex = 0; deviceIndex < configCount; deviceIndex++)
            {
                LightControlConfigurationViewModel vm = new LightControlConfigurationViewModel(_mediator, deviceIndex);
                await vm.Load();
                lightConfigurations.Add(vm);
            }

            return lightConfigurations;
        }

        async Task<IReadOnlyList<IDeviceConfigurationViewModel>> DetectOutputDevices()
        {
            // The detection flags of all kept output configurations are OR-ed together so that one
            // service call covers them. For example, an Advantech type combined with a PulseGen
            // type gives a single request for both.
            DetectionDeviceTypeDto detectionTypes = _outputDeviceConfigurations
                .Select(o => o.DetectionDeviceType)
                .Aggregate((a, b) => a | b);

            IReadOnlyList<DeviceInfoDto> availableDevices = await _deviceDetectionService.GetAvailableDevicesAsync(detectionTypes);

            foreach (ErrorDeviceInfoDto error in availableDevices.OfType<ErrorDeviceInfoDto>())
            {
                // The log uses the default-culture text of DetectDevicesFailed, while the user
                // notification uses the localized string.
                string errorMessage = Strings.ResourceManager.GetDefault("DetectDevicesFailed");
                Log.Error(errorMessage, error.Exception);

                // A LocalizableException supplies its UiMessage for display, and any other
                // exception falls back to its plain Message.
                string errorMessageUi = error.Exception is LocalizableException localizableException
                    ? localizableException.UiMessage
                    : error.Exception.Message;
                EventNotifier.Publish(new GenericErrorNotification(Strings.DetectDevicesFailed + Environment.NewLine + errorMessageUi));
            }

            List<DeviceInfoDto> deviceInfos = availableDevices.Where(d => !(d is ErrorDeviceInfoDto)).ToList();

            // Filter and load the available device types
            List<IDeviceConfigurationViewModel> availableOutputConfigs = new List<IDeviceConfigurationViewModel>();
            foreach (IOutputDeviceConfigurationViewModel configuration in _outputDeviceConfigurations)
            {
                // A configuration is loaded and shown only when at least one device's Type exactly
                // equals its DetectionDeviceType. It then receives the full list of devices
                // without errors and picks from it through UpdateAvailableDevices.
                if (deviceInfos.Any(info => info.Type == configuration.DetectionDeviceType))
                {
                    await configuration.Load();
                    configuration.UpdateAvailableDevices(deviceInfos);

                    availableOutputConfigs.Add(configuration);
                }
            }

            return availableOutputConfigs;
        }
    }
}
