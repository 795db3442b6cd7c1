namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Both wait times are in milliseconds; the one used depends on manual or automatic shutter.
    /// </summary>
    public class LightControlSettingsDto
    {
        /// <summary>
        /// Gets or sets the wait time in milliseconds before starting with manual shutter.
        /// </summary>
        public double WaitBeforeStartWithManualShutterMs { get; set; }

        /// <summary>
        /// Gets or sets the wait time in milliseconds before starting with auto shutter.
        /// </summary>
        public double WaitBeforeStartWithAutoShutterMs { get; set; }
    }
}
