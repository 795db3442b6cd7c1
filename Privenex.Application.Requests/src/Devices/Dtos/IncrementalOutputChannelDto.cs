namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Output channel that also carries the size of one output increment.
    /// </summary>
    public class IncrementalOutputChannelDto : OutputChannelDto
    {
        /// <summary>
        /// Gets or sets the increment size.
        /// </summary>
        public double IncrementSize { get; set; }
    }
}
