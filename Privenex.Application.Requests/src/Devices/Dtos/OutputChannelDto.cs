namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Base for output channels; subclasses add per-channel settings.
    /// </summary>
    public class OutputChannelDto
    {
        /// <summary>
        /// Gets or sets the output channel name.
        /// </summary>
        public string Name { get; set; }
    }
}
