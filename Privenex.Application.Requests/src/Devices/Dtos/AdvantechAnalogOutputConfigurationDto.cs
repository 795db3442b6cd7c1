namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Advantech analog output using a single range for the device.
    /// </summary>
    public class AdvantechAnalogOutputConfigurationDto : AnalogOutputConfigurationDto
    {
        /// <summary>
        /// Gets or sets the range of the analog output.
        /// </summary>
        public AdvantechAnalogRangeDto AnalogRange { get; set; }

        /// <summary>
        /// Gets or sets the advantech profile file path.
        /// </summary>
        public string ProfileFilePath { get; set; }
    }
}
