using Utility.Messaging.Serial;

namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Serial settings default to 115200 baud, 8 data bits and one stop bit. Parity and handshake
    /// keep their enums' zero value.
    /// </summary>
    public class ComPortDto : IConnectionOptionsDto
    {
        /// <summary>
        /// Gets or sets the port name (for example, "COM1").
        /// </summary>
        public string PortName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the port baud rate.
        /// </summary>
        public int BaudRate { get; set; } = 115200;

        /// <summary>
        /// Gets or sets the port data bits.
        /// </summary>
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// Gets or sets the port stop bits.
        /// </summary>
        public StopBits StopBits { get; set; } = StopBits.One;

        /// <summary>
        /// Gets or sets the port parity.
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// Gets or sets the port handshake protocol.
        /// </summary>
        public Handshake Handshake { get; set; }
    }
}
