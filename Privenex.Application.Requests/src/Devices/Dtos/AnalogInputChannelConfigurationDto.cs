namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Digital value range of one analog input channel.
    /// </summary>
    public class AnalogInputChannelConfigurationDto
    {
        /// <summary>
        /// Gets or sets the minimum digital value.
        /// </summary>
        public double MinDigitalValue { get; set; }

        /// <summary>
        /// Gets or sets the maximum digital value.
        /// </summary>
        public double MaxDigitalValue { get; set; }
    }
}
