namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Pulse generator output settings; null modes leave the choice to the device, and the
    /// connection defaults to a COM port.
    /// </summary>
    public class PulseGenOutputConfigurationDto : OutputDeviceConfigurationDto
    {
        /// <summary>
        /// Gets or sets the output mode.
        /// </summary>
        public PulseGenOutputModeDto? OutputMode { get; set; }

        /// <summary>
        /// Gets or sets the trigger mode.
        /// </summary>
        public TriggerModeDto? TriggerMode { get; set; }

        /// <summary>
        /// Gets or sets the default increment size.
        /// </summary>
        public double DefaultIncrementSize { get; set; }

        /// <summary>
        /// Gets or sets the connection options.
        /// </summary>
        public ComPortDto ConnectionOptions { get; set; } = new ComPortDto();
    }
}
