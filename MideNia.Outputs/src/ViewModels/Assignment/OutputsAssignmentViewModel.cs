/*
 * Coordinates the output assignment dialog: it loads the running output devices, maps saved value
 * configurations onto their channels, and builds a new configuration from the user's choices. The
 * expected order is InitializeDevicesAsync, then SetAssociatedOutputValues, then CanCreateDto and
 * CreateDto. Mapping before the devices are loaded searches only the empty starting list, so every
 * saved output is reported missing. AvailableValues is the shared pool that channel selections are
 * matched against, by probe name and value type, both when restoring and when saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using MediatR;
using Nito.Mvvm;

namespace MideNia.Outputs.ViewModels.Assignment
{
    public class OutputsAssignmentViewModel : IOutputsAssignmentViewModel, INotifyPropertyChanged
    {
        private readonly IMediator _mediator;
        private IReadOnlyCollection<OutputDeviceViewModel> _outputDevices;
        private bool _isTriggeredRecordingModeEnabled;
        private OutputDeviceViewModel _selectedOutputDevice;
        private IReadOnlyCollection<ProbeComputedQuantityItem> _availableValues;
        private IReadOnlyCollection<ProbeComputedQuantityItem> _configurableValues;
        private IReadOnlyList<string> _missingDeviceOrChannelNames;

        public OutputsAssignmentViewModel(IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            // Starting with empty lists lets bindings and AnyOutputAvailable read the collections
            // before anything is loaded.
            OutputDevices = new List<OutputDeviceViewModel>();
            AvailableValues = new List<ProbeComputedQuantityItem>();
            ConfigurableValues = new List<ProbeComputedQuantityItem>();
            MissingDeviceOrChannelNames = new List<string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the collection of available devices. Use <see cref="InitializeDevicesAsync"/> to
        /// populate this collection.
        /// </summary>
        public IReadOnlyCollection<OutputDeviceViewModel> OutputDevices
        {
            get => _outputDevices;
            private set
            {
                // For the lists assigned in this class, Equals compares references, so a new list
                // with the same contents still notifies.
                if (Equals(value, _outputDevices)) return;
                _outputDevices = value;
                // AnyOutputAvailable is derived from the device count, so it is re-announced
                // whenever the list is replaced.
                OnPropertyChanged(nameof(AnyOutputAvailable));
                OnPropertyChanged(nameof(OutputDevices));
            }
        }

        public bool AnyOutputAvailable => OutputDevices.Count > 0;

        public bool IsTriggeredRecordingModeEnabled
        {
            get => _isTriggeredRecordingModeEnabled;
            set
            {
                if (value == _isTriggeredRecordingModeEnabled) return;
                _isTriggeredRecordingModeEnabled = value;
                OnPropertyChanged(nameof(IsTriggeredRecordingModeEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        public OutputDeviceViewModel SelectedOutputDevice
        {
            get => _selectedOutputDevice;
            set
            {
                if (Equals(value, _selectedOutputDevice)) return;
                _selectedOutputDevice = value;
                OnPropertyChanged(nameof(SelectedOutputDevice));
            }
        }

        /// <summary>
        /// Gets the collection of available values for the output device.
        /// To repopulate the collection use <see cref="SetAssociatedOutputValues"/>.
        /// </summary>
        public IReadOnlyCollection<ProbeComputedQuantityItem> AvailableValues
        {
            get => _availableValues;
            private set
            {
                if (Equals(value, _availableValues)) return;
                _availableValues = value;
                OnPropertyChanged(nameof(AvailableValues));
            }
        }

        public IReadOnlyCollection<ProbeComputedQuantityItem> ConfigurableValues
        {
            get => _configurableValues;
            private set
            {
                if (Equals(value, _configurableValues)) return;
                _configurableValues = value;
                OnPropertyChanged(nameof(ConfigurableValues));
            }
        }

        /// <summary>
        /// Gets a list of missing devices and/or channels that were assigned earlier.
        /// Use <see cref="SetAssociatedOutputValues"/> to get these names.
        /// </summary>
        public IReadOnlyList<string> MissingDeviceOrChannelNames
        {
            get => _missingDeviceOrChannelNames;
            private set
            {
                if (Equals(value, _missingDeviceOrChannelNames)) return;
                _missingDeviceOrChannelNames = value;
                OnPropertyChanged(nameof(MissingDeviceOrChannelNames));
            }
        }

        public async Task InitializeDevicesAsync()
        {
            // ConfigureAwait(true) resumes on the captured synchronization context, so the
            // property setters below raise their notifications there. The first device, or null
            // when none is running, becomes the selection.
            var devices = await _mediator.Send(new GetRunningOutputDevices()).ConfigureAwait(true);
            OutputDevices = devices.Select(o => new OutputDeviceViewModel(o)).ToList();
            SelectedOutputDevice = OutputDevices.FirstOrDefault();
        }

        public void SetAssociatedOutputValues(OutputValueConfigsDto selectedOutputValueConfigsDto)
        {
            var dtos = new List<ProbeComputedQuantityItem>();

            // Each saved configuration becomes one selectable item that keeps its probe name,
            // value type, unit, averaging, threshold and description.
            foreach (var dto in selectedOutputValueConfigsDto.Values)
            {
                var quantityItem = dto.ComputedValueType.ToComputedQuantityItem(dto.UnitName, false, false);
                var valueConfigViewModel = new ProbeComputedQuantityItem(dto.ProbeId, quantityItem)
                {
                    AveragingSec = dto.AveragingSec,
                    ThresholdValue = dto.ThresholdValue,
                    ThresholdCondition = dto.ThresholdCondition,
                    CustomDescription = dto.CustomDescription
                };
                dtos.Add(valueConfigViewModel);
            }

            // This must be replaced before SelectOutputValues runs, because that method looks up
            // each channel's selection here.
            AvailableValues = dtos;

            // Holds the same item objects, filtered, so an item picked from either list is found
            // by the same lookup in AvailableValues.
            ConfigurableValues = dtos.Where(o => o.QuantityItem.ValueType.IsConfigurableValueType()).ToList();

            SelectOutputValues(selectedOutputValueConfigsDto.Values);

            IsTriggeredRecordingModeEnabled = selectedOutputValueConfigsDto.IsTriggeredRecordingModeEnabled;
        }

        /// <summary>
        /// True only when every channel on every device passes its type's rule; with no devices it
        /// is true. A device type that HasValidConfig does not handle throws out of here.
        /// </summary>
        public bool CanCreateDto()
        {
            // Verify that each associated channel output is valid:
            var validConfig = OutputDevices.SelectMany(dev => dev.Channels)
                                           .Any(ch => !ch.HasValidConfig());

            // This flag is true when at least one channel fails, which blocks creation.
            if (validConfig)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a dto that corresponds to the user selection of configured output values. Call this only if
        /// <see cref="CanCreateDto"/> returns <see langword="true" />, otherwise an <see cref="InvalidOperationException"/> is thrown.
        /// </summary>
        /// <returns>The DTO.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the configuration is invalid.</exception>
        public OutputValueConfigsDto CreateDto()
        {
            if (!CanCreateDto())
            {
                throw new InvalidOperationException(@"Cannot create dto, invalid configuration.");
            }

            // Fresh configurations are built from AvailableValues in the same order, so each call
            // starts with objects that no earlier call has added outputs to.
            var dtos =
                AvailableValues.Select(o =>
                                   new ValueConfigDto
                                   {
                                       ProbeId = o.ProbeName,
                                       ComputedValueType = o.QuantityItem.ValueType,
                                       AveragingSec = o.AveragingSec,
                                       ThresholdValue = o.ThresholdValue,
                                       ThresholdCondition = o.ThresholdCondition,
                                       UnitName = o.QuantityItem.UnitName,
                                       CustomDescription = o.CustomDescription,
                                   })
                               .ToList();

            // Each device appends its assigned channels to the matching configuration; if
            // AvailableValues holds two items with the same probe name and value type, that lookup
            // throws.
            foreach (var channel in OutputDevices)
            {
                channel.AssignOutputValueConfigDtos(dtos);
            }

            var dto = new OutputValueConfigsDto
            {
                IsTriggeredRecordingModeEnabled = IsTriggeredRecordingModeEnabled,
                Values = dtos
            };

            return dto;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For every saved output, finds the device by name and then the channel by name, and
        /// restores the selection and the numbers. An unknown device is recorded by its name, an
        /// unknown channel as "device: channel", and both are skipped.
        /// </summary>
        private void SelectOutputValues(IList<ValueConfigDto> selectedItems)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException(nameof(selectedItems));
            }

            var missingDeviceOrChannelNames = new List<string>();

            foreach (var valueConfig in selectedItems)
            {
                foreach (var outputConfig in valueConfig.Outputs)
                {
                    var outputDevice = OutputDevices.FirstOrDefault(o => o.Name == outputConfig.DeviceName);
                    if (outputDevice == null)
                    {
                        missingDeviceOrChannelNames.Add(outputConfig.DeviceName);
                        continue;
                    }

                    var outputChannel =
                        outputDevice.Channels.FirstOrDefault(o => o.ChannelName == outputConfig.DeviceChannel);

                    if (outputChannel == null)
                    {
                        missingDeviceOrChannelNames.Add(outputDevice.Name + @": " + outputConfig.DeviceChannel);
                        continue;
                    }

                    // Find corresponding value config in this dialog:
                    outputChannel.SelectedValue = AvailableValues.FirstOrDefault(o => o.ProbeName == valueConfig.ProbeId &&
                                                                             o.QuantityItem.ValueType == valueConfig.ComputedValueType);
                    // These run after SelectedValue, so the saved step replaces any default the
                    // selection just filled in, even with null.
                    outputChannel.MaxValue = outputConfig.MaxValue;
                    outputChannel.MinValue = outputConfig.MinValue;
                    outputChannel.IncrementSize = outputConfig.IncrementSize;
                }
            }

            // Distinct collapses repeats, so a missing device referenced by three outputs is
            // listed once.
            MissingDeviceOrChannelNames = missingDeviceOrChannelNames.Distinct().ToList();
        }
    }
}
