/*
 * Wraps one input device's data for the assignment view and turns the channels the user selected
 * into value configurations. The constructor builds one channel view model per device channel,
 * each seeded with the same default averaging time. CreateValueConfigDtos later reads each
 * channel's selection and probe quantity settings back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Outputs.ViewModels.Assignment
{
    public class InputDeviceViewModel
    {
        private readonly InputDeviceDto _dto;

        public InputDeviceViewModel(InputDeviceDto dto, decimal defaultAveragingSec)
        {
            // A null device fails here, before the channel list is built from it.
            _dto = dto ?? throw new ArgumentNullException(nameof(dto));

            Channels =
                _dto.Channels
                    .Select(ch => new InputChannelViewModel(ch, defaultAveragingSec))
                    .ToList();
        }

        public string Name => _dto.DeviceName;

        public bool IsAnalog => _dto.IsAnalog;

        public IReadOnlyCollection<InputChannelViewModel> Channels { get; }
        
        /// <summary>
        /// Lazily yields one configuration per selected channel, copying the probe quantity's
        /// settings and tagging it with this device's name and the channel name. Each enumeration
        /// builds new objects, so call ToList once to keep a stable set. Unselected channels
        /// produce nothing, so a device with no selection yields an empty sequence.
        /// </summary>
        public IEnumerable<ValueConfigDto> CreateValueConfigDtos()
        {
            foreach (var channel in Channels)
            {
                if (channel.IsSelected)
                {
                    yield return new ValueConfigDto
                    {
                        ComputedValueType = channel.ProbeValueQuantity.QuantityItem.ValueType,
                        // the name of the probe that is setting an output value for the given device channel:
                        ProbeId = channel.ProbeValueQuantity.ProbeName,
                        AveragingSec = channel.ProbeValueQuantity.AveragingSec,
                        ThresholdValue = channel.ProbeValueQuantity.ThresholdValue,
                        ThresholdCondition = channel.ProbeValueQuantity.ThresholdCondition,
                        UnitName = channel.ProbeValueQuantity.QuantityItem.UnitName,
                        CustomDescription = channel.ProbeValueQuantity.CustomDescription,
                        InputDeviceName = this.Name,
                        InputChannelName = channel.DeviceChannelName
                    };
                }
            }
        }
    }
}
