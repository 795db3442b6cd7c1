namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Base for output device settings; not started with the application unless set.
    /// </summary>
    public abstract class OutputDeviceConfigurationDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether the device should run on application start.
        /// </summary>
        public bool RunOnApplicationStart { get; set; }
    }
}
