/*
 * Immutable description of an input device with its analog flag and channels; the constructor
 * rejects a null or empty name and a null channel collection.
 */
using System;
using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.Devices.Dtos
{
    public class InputDeviceDto
    {
        public InputDeviceDto(string deviceName, bool isAnalog, IReadOnlyCollection<InputDeviceChannelDto> channels)
        {
            if(string.IsNullOrEmpty(deviceName))
                throw new ArgumentException("The value cannot be null or empty.", nameof(deviceName));

            DeviceName = deviceName;
            IsAnalog   = isAnalog;
            // The collection reference is stored directly rather than copied, and an empty
            // collection is accepted.
            Channels   = channels ?? throw new ArgumentNullException(nameof(channels));
        }

        public string                             DeviceName { get; }

        public bool                               IsAnalog   { get; }

        public IReadOnlyCollection<InputDeviceChannelDto> Channels   { get; }
    }
}
