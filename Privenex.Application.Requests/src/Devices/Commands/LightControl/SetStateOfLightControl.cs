using System;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    public class SetStateOfLightControl(bool value, int? deviceIndex = null) : IRequest
    {
        /// <summary>
        /// The on/off state to set; DeviceIndex chooses one device, or all of them when null.
        /// </summary>
        public bool Value { get; } = value;

        /// <summary>
        /// Index of the device-under-test. Null, to control all devices.
        /// </summary>
        public int? DeviceIndex { get; } = deviceIndex;
    }
}
