/*
 * Represents one running output device and, when the configuration is saved, attaches each
 * assigned channel to its matching value configuration. The constructor derives the type flags
 * from the device type and passes that type to every channel, so each channel applies its own
 * validation rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Outputs.ViewModels.Assignment
{
    public class OutputDeviceViewModel
    {
        public OutputDeviceViewModel(OutputDeviceDto outputDeviceDto)
        {
            Name = outputDeviceDto.DeviceName;
            IsAnalog = outputDeviceDto.DeviceType == OutputDeviceType.Analog;
            IsIncremental = outputDeviceDto.DeviceType == OutputDeviceType.Incremental;
            Description = outputDeviceDto.Description;

            Channels =
                outputDeviceDto.ChannelNames
                               .Select(ch => new OutputChannelViewModel(ch, outputDeviceDto.DeviceType))
                               .ToList();
        }

        public string Name { get; }
        public bool IsAnalog { get; }
        public bool IsIncremental { get; }
        public string Description { get; }

        public IReadOnlyCollection<OutputChannelViewModel> Channels { get; }

        /// <summary>
        /// For each channel with a selected value, looks up the one configuration with the same
        /// probe name and value type and appends an output entry with this device name, the channel
        /// name, the channel's bounds and its step. The passed configurations are changed in place,
        /// and channels without a selection are skipped. SingleOrDefault throws if two
        /// configurations match, and no match throws the logic error below.
        /// </summary>
        public void AssignOutputValueConfigDtos(IReadOnlyList<ValueConfigDto> dtos)
        {
            foreach (var channel in Channels)
            {
                if (channel.SelectedValue != null)
                {
                    // We should always find a dto that corresponds to the same probe and computed value type:
                    var valueConfigDto = dtos.SingleOrDefault(dto => dto.ProbeId == channel.SelectedValue.ProbeName &&
                                                                     dto.ComputedValueType == channel.SelectedValue.QuantityItem.ValueType);
                    if (valueConfigDto == null)
                    {
                        throw new InvalidOperationException(@"Logic error - the corresponding value config was not found.");
                    }

                    // All three numeric fields are copied whatever the device type, so a digital
                    // channel carries whatever values it holds.
                    var outputConfigDto = new OutputConfigDto(this.Name, channel.ChannelName)
                    {
                        MaxValue = channel.MaxValue,
                        MinValue = channel.MinValue,
                        IncrementSize = channel.IncrementSize
                    };
                    valueConfigDto.Outputs.Add(outputConfigDto);
                }
            }
        }
    }
}
