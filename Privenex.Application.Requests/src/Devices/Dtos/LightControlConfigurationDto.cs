namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Light control settings; port and device name default to empty, never null.
    /// </summary>
    public class LightControlConfigurationDto
    {
        /// <summary>
        /// Gets or sets the COM port name.
        /// </summary>
        public string PortName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public string DeviceName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the device should run on application start.
        /// </summary>
        public bool RunOnApplicationStart { get; set; }

        /// <summary>
        /// Gets or sets the trigger mode.
        /// </summary>
        public TriggerModeDto TriggerMode { get; set; }

        /// <summary>
        /// Gets or sets the serial port names available when the configuration was created.
        /// </summary>
        public string[] PortNames { get; set; }
    }
}
