using Ninja.WebSockets;
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Utility.Messaging.Common;

namespace Utility.Messaging.Tcp
{
    /// <summary>
    /// HttpFilePath has no DataMember, so it is not serialized and is lost on a round trip.
    /// </summary>
    [DataContract(Name = nameof(TcpServerOptions))]
    public class TcpServerOptions : IServerOptions, IEquatable<TcpServerOptions>
    {
        /// <summary>
        /// Tcp port name on this machine to listen connections on.
        /// </summary>
        [DataMember(Name=nameof(PortNumber), IsRequired=true)]
        public int PortNumber { get; private set; }

        /// <summary>
        /// Use UDP datagram service to send background notifications.
        /// Beware, that reliability cannot be guaranteed.
        /// </summary>
        [DataMember(Name = nameof(UseDatagramForBackgroundNotifications), IsRequired = false, EmitDefaultValue = false)]
        public bool UseDatagramForBackgroundNotifications { get; set; }

        /// <summary>
        /// Path to HTML file, loaded on request to the base endpoint. Used mainly for testing purposes.
        /// </summary>
        public string HttpFilePath { get; set; }

        [DataMember(Name = nameof(UseWebSocket), IsRequired = false, EmitDefaultValue = false)]
        public bool UseWebSocket { get; set; }

        [DataMember(Name = nameof(WebSocketKeepAliveIntervalSec), IsRequired = false, EmitDefaultValue = false)]
        public int WebSocketKeepAliveIntervalSec { get; set; }

        /// <summary>
        /// Use only from within the server
        /// </summary>
        [Pure]
        internal WebSocketServerOptions GetWebSocketOptions()
        {
            // A zero interval, the default when WebSocketKeepAliveIntervalSec is unset, gives a
            // zero TimeSpan.
            return new WebSocketServerOptions {KeepAliveInterval = TimeSpan.FromSeconds(WebSocketKeepAliveIntervalSec)};
        }

        /// <param name="portNumber">Tcp port name on this machine to listen connections on.</param>
        /// <param name="useDatagram">Use UDP datagram service to send background notifications. Beware, that reliability cannot be guaranteed.</param>
        public TcpServerOptions(int portNumber, bool useDatagram)
        {
            PortNumber = portNumber;
            UseDatagramForBackgroundNotifications = useDatagram;
        }

        /// <summary>
        /// Equality compares only the port and datagram flag; HttpFilePath and the WebSocket
        /// settings are ignored.
        /// </summary>
        public bool Equals(TcpServerOptions other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return PortNumber == other.PortNumber && UseDatagramForBackgroundNotifications == other.UseDatagramForBackgroundNotifications;
        }

        public override string ToString() => $"(TcpServer) Port={PortNumber} Datagram={UseDatagramForBackgroundNotifications} WebSocket={UseWebSocket}";
    }
}
