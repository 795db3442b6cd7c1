/*
 * PulseGen output configuration built on the base class. It adds COM port connection options,
 * output and trigger mode choices, and a default increment size validated through
 * INotifyDataErrorInfo. When the selected device changes, the view is told whether that device
 * supports both modes, and if it does, the modes are copied from the device info. LoadImpl fetches
 * the DTO through the mediator and revalidates it. SaveChanges refuses to send while an error is
 * present; ApplyConfiguration sends only the active flag, and IsRunning queries the running state.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PulseGenOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.PulseGenOutput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;

namespace MideNia.Outputs.ViewModels
{
    public class PulseGenOutputConfigurationViewModel : OutputConfigurationViewModelBase<PulseGenOutputConfigurationDto>,
        IPulseGenOutputConfigurationViewModel, INotifyDataErrorInfo
    {
        private readonly IMediator _mediator;
        private string _errorMessage;

        public PulseGenOutputConfigurationViewModel(
            IMediator mediator,
            IDeviceDetectionService detectionService)
        {
            _mediator = mediator;
            ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.PulseGen);
            
            // The handler reacts only to device selection, keeping HasOutputAndTriggerMode and the
            // mode choices in step with the chosen device.
            ConnectionOptions.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        /// <inheritdoc />
        public override string DeviceName => "PulseGen";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.PulseGen;

        /// <inheritdoc />
        public ComPortSettingsViewModel ConnectionOptions { get; }

        /// <summary>
        /// True only when the selected device is a PulseGenOutputDeviceInfoDto with both feature
        /// flags; no selection or any other device type gives false.
        /// </summary>
        public bool HasOutputAndTriggerMode =>
            (ConnectionOptions.SelectedDevice is PulseGenOutputDeviceInfoDto dto) &&
            dto.Features.HasFlag(PulseGenFeaturesDto.OutputMode) &&
            dto.Features.HasFlag(PulseGenFeaturesDto.TriggerMode);

        /// <summary>
        /// Nullable, so the output mode can stay unset in the DTO.
        /// </summary>
        public PulseGenOutputModeDto? SelectedOutputMode
        {
            get => Dto.OutputMode;
            set
            {
                if (SelectedOutputMode == value)
                {
                    return;
                }

                Dto.OutputMode = value;
                OnPropertyChanged(nameof(SelectedOutputMode));
            }
        }

        public TriggerModeDto? SelectedTriggerMode
        {
            get => Dto.TriggerMode;
            set
            {
                if (SelectedTriggerMode == value)
                {
                    return;
                }

                Dto.TriggerMode = value;
                OnPropertyChanged(nameof(SelectedTriggerMode));
            }
        }

        public double DefaultIncrementSize
        {
            get => Dto.DefaultIncrementSize;
            set
            {
                if (DefaultIncrementSize == value)
                {
                    return;
                }

                Dto.DefaultIncrementSize = value;
                // Validates before notifying, so the error is already set when the view reads the
                // new value.
                ValidateIncrementSize();
                OnPropertyChanged(nameof(DefaultIncrementSize));
            }
        }

        private void ValidateIncrementSize()
        {
            // Example: 0, or any value whose magnitude is at most double.Epsilon, gives the error;
            // 0.5 and -0.5 both pass, because the absolute value is tested.
            _errorMessage = 
                (System.Math.Abs(DefaultIncrementSize) <= double.Epsilon) 
                    ? Strings.MustBeNonZero 
                    : null;

            // Raised on every validation, even when the error state is unchanged, so the view
            // re-reads GetErrors.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(DefaultIncrementSize)));
        }

        protected override async Task LoadImpl()
        {
            var dto = await _mediator.Send(new LoadPulseGenOutputConfiguration());

            // Goes through the base setter, which re-announces RunOnApplicationStart.
            Dto = dto;
            ConnectionOptions.SetDto(Dto.ConnectionOptions);
            // Revalidates the loaded value so HasErrors matches the stored increment size before
            // any edit.
            ValidateIncrementSize();
            // An empty name refreshes every binding after the whole DTO has been replaced.
            OnPropertyChanged(string.Empty);
        }

        public override async Task SaveChanges()
        {
            if (HasErrors)
            {
                // Callers are expected to check Validate first; with an error present, this throws
                // and nothing is sent.
                throw new System.InvalidOperationException("Output configuration has errors.");
            }

            await _mediator.Send(new SavePulseGenOutputConfiguration(Dto));
        }

        public override bool Validate() => !HasErrors;

        public override async Task<bool> IsRunning()
        {
            return await _mediator.Send(new IsPulseGenOutputRunning());
        }
        
        public override async Task ApplyConfiguration()
        {
            // Only the active flag travels with this request; the configuration itself is stored
            // through SaveChanges.
            await _mediator.Send(new ApplyPulseGenOutputConfiguration(IsActive));
        }
        
        public IEnumerable GetErrors(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(DefaultIncrementSize):
                    // DefaultIncrementSize is the only property that can carry an error; other
                    // names get null.
                    return new []{_errorMessage};

                default:
                    return null;
            }
        }

        /// <summary>
        /// Derived solely from the increment size message, so clearing that message clears every
        /// error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrEmpty(_errorMessage);

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <inheritdoc />
        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            ConnectionOptions.UpdateAvailableDevices(detectedDevices);
        }
        
        private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName != nameof(ConnectionOptions.SelectedDevice))
            {
                return;
            }

            // Raised before the modes are copied, so the view's visibility updates even when the
            // new device lacks the features.
            OnPropertyChanged(nameof(HasOutputAndTriggerMode));

            // Whenever a capable device is selected, the device's reported modes overwrite the
            // current selections.
            if (HasOutputAndTriggerMode && 
                ConnectionOptions.SelectedDevice is PulseGenOutputDeviceInfoDto dto)
            {
                SelectedOutputMode = dto.OutputMode;
                SelectedTriggerMode = dto.TriggerMode;
            }
        }
    }
}
