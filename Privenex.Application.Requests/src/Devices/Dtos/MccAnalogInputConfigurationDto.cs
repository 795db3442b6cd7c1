/*
 * MCC analog input settings: a nullable device ID, a total sample rate and sixteen per-channel
 * configurations, which Channels returns in index order as a new array on every read.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Satisfies IAnalogInputConfigurationDto through DeviceId, which stays null unless it is
    /// assigned.
    /// </summary>
    public class MccAnalogInputConfigurationDto : InputDeviceConfigurationDto, IAnalogInputConfigurationDto
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        public int? DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the total sample rate.
        /// </summary>
        public int TotalSampleRate { get; set; }

        /// <summary>
        /// Unlike the Advantech channel properties, these have no initializer, so each is null
        /// until set. Channels then yields null entries: setting only Channel0Config gives one
        /// object followed by fifteen nulls, so callers iterating Channels must handle null items.
        /// </summary>
        public MccAnalogInputChannelConfigurationDto Channel0Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel1Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel2Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel3Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel4Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel5Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel6Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel7Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel8Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel9Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel10Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel11Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel12Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel13Config { get; set; }
        public MccAnalogInputChannelConfigurationDto Channel14Config { get; set; }
        /// <summary>
        /// Channels lists these sixteen properties in the order 0 to 15. A new channel property
        /// must also be added to that array before it appears there.
        /// </summary>
        public MccAnalogInputChannelConfigurationDto Channel15Config { get; set; }

        /// <summary>
        /// Gets all channel configurations.
        /// </summary>
        public IEnumerable<MccAnalogInputChannelConfigurationDto> Channels =>
            new MccAnalogInputChannelConfigurationDto[]
            {
                Channel0Config, Channel1Config, Channel2Config, Channel3Config, Channel4Config,
                Channel5Config, Channel6Config, Channel7Config, Channel8Config, Channel9Config,
                Channel10Config, Channel11Config, Channel12Config, Channel13Config, Channel14Config,
                Channel15Config
            };
    }
}
