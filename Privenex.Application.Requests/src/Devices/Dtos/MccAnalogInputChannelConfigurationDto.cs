namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Adds an MCC range; null leaves it unset.
    /// </summary>
    public class MccAnalogInputChannelConfigurationDto : AnalogInputChannelConfigurationDto
    {
        /// <summary>
        /// Gets or sets the analog range of the channel.
        /// </summary>
        public MccAnalogRangeDto? AnalogRange { get; set; }
    }
}
