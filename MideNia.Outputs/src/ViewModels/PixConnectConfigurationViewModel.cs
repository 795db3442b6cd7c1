/*
 * Configuration view model for the PIX Connect device, kept as a single DTO that the mediator
 * loads, saves and tests. Load replaces the DTO, pushes its COM port settings into
 * ConnectionOptions and refreshes every binding. SaveChanges reverses this by copying
 * ConnectionOptions back into the DTO before it sends the save request. TestConnection saves
 * first, so the test request carries the current settings. IsActive reads and writes the DTO, so
 * it is persisted by the next save.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.PixConnectInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.PixConnectInput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public class PixConnectConfigurationViewModel : IInputDeviceConfigurationViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PixConnectConfigurationViewModel));
        private readonly ILicenseManager _licenseManager;
        private readonly IMediator _mediator;
        private PixConnectInputConfigurationDto _dto;
        private NotifyTask _applyChangesNotifyTask;

        public PixConnectConfigurationViewModel(
            ILicenseManager licenseManager,
            IMediator mediator,
            IDeviceDetectionService detectionService)
        {
            _licenseManager = licenseManager;
            _mediator = mediator;
            // An empty DTO lets IsActive and the bindings be read before Load runs.
            _dto = new PixConnectInputConfigurationDto();
            // Its device list is filled later through UpdateAvailableDevices.
            ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
            ApplyChangesCommand = new DelegateCommand(() =>
            {
                // Each run replaces the previous NotifyTask, so the view follows only the latest
                // apply.
                ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log);
            });
        }

        /// <inheritdoc />
        public string DeviceName => "PIX Connect";

        /// <inheritdoc />
        public bool IsActive
        {
            get => _dto.IsActive;
            set
            {
                // An unchanged value raises no notification.
                if (IsActive == value)
                {
                    return;
                }

                _dto.IsActive = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

        /// <inheritdoc />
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

        /// <inheritdoc />
        public ICommand ApplyChangesCommand { get; }

        public ComPortSettingsViewModel ConnectionOptions { get; }

        public bool IsSupportedByLicense() => _licenseManager.IsFeatureAvailable(Feature.PixConnectOutput);

        public async Task Load()
        {
            var dto = await _mediator.Send(new LoadPixConnectInputConfiguration());
            // Replacing the DTO discards any unsaved edits.
            _dto = dto;

            ConnectionOptions.SetDto(_dto.ConnectionOptions);
            // Clears the result of an earlier apply so it is not shown for the reloaded settings.
            ApplyChangesNotifyTask = null;
            // An empty property name tells WPF bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        public async Task SaveChanges()
        {
            // The editor's current settings must be copied into the DTO before saving; the cast
            // throws if GetDto returns another DTO type.
            _dto.ConnectionOptions = (ComPortDto)ConnectionOptions.GetDto();

            await _mediator.Send(new SavePixConnectInputConfiguration(_dto));
        }

        /// <summary>
        /// There are no fields to check, so the configuration always counts as valid.
        /// </summary>
        public bool Validate() => true;

        public async Task TestConnection()
        {
            // Saving first means the test uses the same settings that are now stored.
            await SaveChanges();
            await _mediator.Send(new TestPixConnectInputConnection(_dto));
        }

        public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Forwards detection results so the COM port choices stay current.
            ConnectionOptions.UpdateAvailableDevices(detectedDevices);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
