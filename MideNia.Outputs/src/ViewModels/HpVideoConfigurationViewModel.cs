/*
 * Edits the HP Video output settings by loading a configuration DTO through MediatR and sending
 * save, apply and running-state requests back through the same mediator. The COM port part of the
 * DTO is bound to a ComPortSettingsViewModel during load, and device detection results are
 * forwarded only to it. LoadImpl has to run before SaveChanges, because the save sends whatever
 * Dto currently holds.
 */
using Privenex.Application.Requests.Devices.Commands.HpVideoOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.HpVideoOutput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MideNia.Outputs.ViewModels
{
    public class HpVideoConfigurationViewModel : OutputConfigurationViewModelBase<HpVideoConfigurationDto>
    {
        private readonly IMediator _mediator;

        private ComPortSettingsViewModel _connectionOptions;

        public HpVideoConfigurationViewModel(IMediator mediator, IDeviceDetectionService detectionService)
        {
            _mediator = mediator;
            // The COM port settings exist from construction, so UpdateAvailableDevices can be
            // forwarded even before any load; they only receive their DTO section in LoadImpl.
            ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
        }


        public override string DeviceName => "HP Video";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;


        public ComPortSettingsViewModel ConnectionOptions
        {
            get => _connectionOptions;
            private set
            {
                if (Equals(_connectionOptions, value))
                    return;
                _connectionOptions = value;
                OnPropertyChanged(nameof(ConnectionOptions));
            }
        }

        protected override async Task LoadImpl()
        {
            var dto = await _mediator.Send(new LoadHpVideoConfiguration());
            Dto = dto;
            // Runs after Dto is assigned, so the COM port view model gets the section of the
            // freshly loaded configuration.
            ConnectionOptions.SetDto(Dto.ComPort);
            // An empty property name tells WPF bindings that every property of this view model may
            // have changed, which refreshes all bound values at once.
            OnPropertyChanged(string.Empty);
        }

        public override async Task SaveChanges()
        {
            await _mediator.Send(new SaveHpVideoConfiguration(Dto));
        }

        public override bool Validate()
        {
            // No rule is checked, so this configuration always passes validation.
            return true;
        }

        public override async Task ApplyConfiguration()
        {
            // Only the IsActive flag is sent, not Dto, so unsaved edits are not part of this
            // request.
            await _mediator.Send(new ApplyHpVideoOutputConfiguration(IsActive));
        }

        public override async Task<bool> IsRunning()
        {
            return await _mediator.Send(new IsHpVideoOutputRunning());
        }

        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            ConnectionOptions.UpdateAvailableDevices(detectedDevices);
        }
    }
}
