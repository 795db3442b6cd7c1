namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// TCP server settings listening on port 8749 unless changed. The keep-alive is given in
    /// seconds.
    /// </summary>
    public class TcpServerOptionsDto : IConnectionOptionsDto
    {
        /// <summary>
        /// Gets or sets the port number of the server.
        /// </summary>
        public int PortNumber { get; set; } = 8749;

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
