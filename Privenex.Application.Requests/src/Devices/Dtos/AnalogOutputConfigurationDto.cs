namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Base for analog outputs; a null DeviceId means no device is selected.
    /// </summary>
    public class AnalogOutputConfigurationDto : OutputDeviceConfigurationDto
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        public int? DeviceId { get; set; }
    }
}
