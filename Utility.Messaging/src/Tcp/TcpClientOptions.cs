using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Utilities;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Utility.Messaging.Tcp
{
    /// <summary>
    /// The remote end of a TCP connection: the server a client connects to, or the client a server
    /// accepted. HttpFilePath has no DataMember, as in TcpServerOptions.
    /// </summary>
    [DataContract(Name = nameof(TcpClientOptions))]
    public class TcpClientOptions : IClientOptions, IEquatable<TcpClientOptions>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TcpClientOptions));

        [DataMember(Name = nameof(HostName), IsRequired = true)]
        public string HostName { get; private set; }

        [DataMember(Name = nameof(PortNumber), IsRequired = true)]
        public int PortNumber { get; private set; }

        /// <summary>
        /// Use UDP datagram service for background notifications. Beware, that reliability cannot be guaranteed.
        /// </summary>
        [DataMember(Name = nameof(UseDatagramForBackgroundNotifications), IsRequired = false, EmitDefaultValue = false)]
        public bool UseDatagramForBackgroundNotifications { get; set; }

        public string HttpFilePath { get; set; }

        [DataMember(Name = nameof(UseWebSocket), IsRequired = false, EmitDefaultValue = false)]
        public bool UseWebSocket { get; set; }

        [DataMember(Name = nameof(WebSocketKeepAliveIntervalSec), IsRequired = false, EmitDefaultValue = false)]
        public int WebSocketKeepAliveIntervalSec { get; set; }

        public TcpClientOptions(string hostName, int portNumber, bool useDatagram)
        {
            HostName = hostName ?? throw new ArgumentNullException(nameof(hostName));
            PortNumber = portNumber;
            UseDatagramForBackgroundNotifications = useDatagram;
        }

        /// <summary>
        /// The UDP side channel from localPort (the local end of the TCP connection) to this end
        /// point; null when datagrams are not used or the port cannot be had.
        /// </summary>
        [CanBeNull]
        public IDatagramService TryCreateDatagramService(int localPort)
        {
            if (!UseDatagramForBackgroundNotifications)
                return null;

            try
            {
                return new UdpDatagramService(localPort, HostName, PortNumber);
            }
            catch (SocketException ex)
            {
                Log.Warn($"No datagram service for {this}, background notifications go over TCP.", ex);
                return null;
            }
        }

        /// <summary>
        /// For example ws://host:port/cam/2 for the camera end point 2.
        /// </summary>
        [NotNull]
        public Uri GetWebSocketUri(EndPointType endPointType, int endPointKey)
        {
            return new Uri($"ws://{HostName}:{PortNumber}/{EndPointParser.EndPointTypeToPath(endPointType, endPointKey)}");
        }

        public bool Equals(TcpClientOptions other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return HostName == other.HostName && PortNumber == other.PortNumber &&
                   UseDatagramForBackgroundNotifications == other.UseDatagramForBackgroundNotifications;
        }

        public override string ToString() => $"(TcpClient) {HostName}:{PortNumber} Datagram={UseDatagramForBackgroundNotifications} WebSocket={UseWebSocket}";
    }
}
