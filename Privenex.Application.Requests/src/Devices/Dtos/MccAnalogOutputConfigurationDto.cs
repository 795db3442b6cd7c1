namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Elements are nullable, so a channel range may be unset.
    /// </summary>
    public class MccAnalogOutputConfigurationDto : AnalogOutputConfigurationDto
    {
        /// <summary>
        /// Gets or sets the analog ranges of the output channels.
        /// </summary>
        public MccAnalogRangeDto?[] AnalogRanges { get; set; }
    }
}
