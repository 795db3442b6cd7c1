namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Privenex API output; the connection defaults to a COM port and can be replaced by a TCP option
    /// set.
    /// </summary>
    public class PrivenexApiConfigurationDto : OutputDeviceConfigurationDto
    {
        /// <summary>
        /// Gets or sets the Privenex API connection options.
        /// </summary>
        public IConnectionOptionsDto ConnectionOptions { get; set; } = new ComPortDto();

        /// <summary>
        /// Gets or sets a value indicating whether a binary interface shall be used instead of ASCII.
        /// </summary>
        public bool IsBinary { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether white space only lines shall be ignored.
        /// </summary>
        public bool IgnoreWhiteSpaceMessages { get; set; }

        /// <summary>
        /// Gets or sets the text message delimiter.
        /// </summary>
        public TextMessageDelimiterDto MessageDelimiter { get; set; }
        /// <summary>
        /// Gets or sets image streaming options.
        /// </summary>
        public ImageStreamingOptionsDto StreamingOptions { get; set; } = new ImageStreamingOptionsDto();
    }
}
