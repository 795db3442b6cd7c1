namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Base for input device settings; inactive unless set.
    /// </summary>
    public class InputDeviceConfigurationDto
    {
        /// <summary>
        /// Gets or sets a value indicating whether the input device is active.
        /// </summary>
        public bool IsActive { get; set; }
    }
}
