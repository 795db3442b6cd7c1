namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// TCP client settings. The host defaults to empty and the port to zero, so both must be set
    /// before connecting. The keep-alive is in seconds.
    /// </summary>
    public class TcpClientOptionsDto : IConnectionOptionsDto
    {
        /// <summary>
        /// Gets or sets the name of the host for the communication.
        /// </summary>
        public string HostName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the port number of the server.
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// Gets or sets whether to use datagram messages for background notifications.
        /// </summary>
        public bool UseDatagramForBackgroundNotifications { get; set; }

        /// <summary>
        /// Gets or sets whether the WebSocket transport is used.
        /// </summary>
        public bool UseWebSocket { get; set; }

        /// <summary>
        /// Gets or sets the WebSocket keep-alive interval in seconds.
        /// </summary>
        public int WebSocketKeepAliveIntervalSec { get; set; }

        /// <summary>
        /// Gets or sets an HTTP file path resource.
        /// </summary>
        public string HttpFilePath { get; set; }
    }
}
