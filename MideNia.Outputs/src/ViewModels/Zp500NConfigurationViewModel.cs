/*
 * Configuration view model for the ZP-500N device, kept as a single DTO that the mediator loads,
 * saves and tests. Load replaces the DTO, pushes its COM port settings into ConnectionOptions and
 * refreshes every binding. SaveChanges copies ConnectionOptions back into the DTO before it sends
 * the save request. TestConnection saves first, so the test request uses the stored settings.
 * IsActive and NumericFormat read and write the DTO directly, so both are persisted by the next
 * save.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.ZP500N;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.ZP500N;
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
    public class Zp500NConfigurationViewModel : IInputDeviceConfigurationViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(Zp500NConfigurationViewModel));
        private readonly ILicenseManager _licenseManager;
        private readonly IMediator _mediator;
        private Zp500NInputConfigurationDto _dto;
        private NotifyTask _applyChangesNotifyTask;

        public Zp500NConfigurationViewModel(
            ILicenseManager licenseManager,
            IMediator mediator,
            IDeviceDetectionService detectionService)
        {
            _licenseManager = licenseManager;
            _mediator = mediator;
            // An empty DTO lets IsActive and NumericFormat be read before Load runs.
            _dto = new Zp500NInputConfigurationDto();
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
        public string DeviceName => "ZP-500N";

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

        public Zp500NNumericFormatDto NumericFormat
        {
            get => _dto.NumericFormat;
            set
            {
                // Setting the same format again raises no notification.
                if (NumericFormat == value)
                {
                    return;
                }

                _dto.NumericFormat = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Availability of this device depends on the ZP-500N input licence feature.
        /// </summary>
        public bool IsSupportedByLicense() => _licenseManager.IsFeatureAvailable(Feature.Zp500NInput);

        public async Task Load()
        {
            var dto = await _mediator.Send(new LoadZp500NInputConfiguration());
            // Replacing the DTO discards any unsaved edits to the active flag and numeric format.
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

            await _mediator.Send(new SaveZp500NInputConfiguration(_dto));
        }

        /// <summary>
        /// There are no fields to check, so the configuration always counts as valid.
        /// </summary>
        public bool Validate() => true;

        public async Task TestConnection()
        {
            // Saving first means the test and the stored configuration use the same settings.
            await SaveChanges();
            await _mediator.Send(new TestZp500NInputConnection(_dto));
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
