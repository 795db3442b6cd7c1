using System.Collections.Generic;

namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Describes an output device by name, type, channels and description, with every member
    /// settable and none checked.
    /// </summary>
    public class OutputDeviceDto
    {
        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        public OutputDeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the name of the available channels.
        /// </summary>
        public IReadOnlyCollection<OutputChannelDto> ChannelNames { get; set; }

        /// <summary>
        /// Gets or sets the device description.
        /// </summary>
        public string Description { get; set; }
    }
}
