using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utils.Logger;
using JetBrains.Annotations;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Common
{
    /// <summary>
    /// Optional channel that works without a connection. Text messages are framed by the given
    /// delimiter and encoding.
    /// </summary>
    public interface IDatagramService : IDisposable
    {
        void SendBinary([NotNull] byte[] datagram, int length);

        void SendText([NotNull] string message, [NotNull] Encoding encoding, [NotNull] string delimiter);

        /// <summary>
        /// Returns the number of bytes written into the buffer given.
        /// </summary>
        int ReceiveBinary([NotNull] byte[] datagram);

        string ReceiveText([NotNull] Encoding encoding, [NotNull] string delimiter);
    }

    /// <summary>
    /// Created by ConnectionFactory with its timeouts already applied.
    /// </summary>
    public interface IMessageClient : IDisposable
    {
        /// <exception cref="NotSupportedException">If connection type is not supported.</exception>
        ConnectionType ConnectionType { get; }

        [NotNull]
        ProtocolConfiguration Config { get; }

        /// <summary>
        /// Values in milliseconds. MaxReceiveTimeMs limits how long the client waits for a reply.
        /// </summary>
        int WriteTimeoutMs { get; set; }

        int MaxReceiveTimeMs { get; set; }
        
        /// <exception cref="ObjectDisposedException">After client has been disposed.</exception>
        [NotNull]
        [ItemCanBeNull]
        Task ConnectAsync([NotNull] IClientOptions options, CancellationToken ct = default(CancellationToken));
        
        /// <exception cref="InvalidOperationException">If not connected.</exception>
        [NotNull]
        IClientStreamProcessor GetProcessor();

        /// <summary>
        /// GetProcessor needs this to be true, otherwise it throws InvalidOperationException.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// If any connection error has occurred, this is the exception that happened (last).
        /// </summary>
        [CanBeNull]
        Exception ErrorException { get; }
        
        event EventHandler ErrorOccurred;
        event EventHandler ServerDisconnected;
    }

    public interface IMessageClient<in TClientOptions> : IMessageClient
        where TClientOptions : IClientOptions
    {
        /// <summary>
        /// Avoids casts when usings a strongly typed client options class.
        /// </summary>
        [NotNull]
        [ItemCanBeNull]
        Task ConnectAsync([NotNull] TClientOptions options, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    /// Start sets IsRunning, and StopAsync ends with ServerStopped.
    /// </summary>
    public interface IMessageServer : IDisposable
    {
        [NotNull]
        Utils.Logger.ILogger RawMessagesLog { get; set; }

        /// <exception cref="NotSupportedException">If connection type is not supported.</exception>
        ConnectionType ConnectionType { get; }

        [NotNull]
        ProtocolConfiguration Config { get; }

        int WriteTimeoutMs { get; set; }

        /// <exception cref="ObjectDisposedException">After server has been disposed.</exception>
        void Start([NotNull] IServerOptions options);

        [NotNull]
        Task StopAsync();

        event EventHandler ServerStopped;

        bool IsRunning { get; }

        event EventHandler ErrorOccurred;

        /// <summary>
        /// If any listening error has occurred, this is the exception that happened (last).
        /// </summary>
        [CanBeNull]
        Exception ErrorException { get; }
        
        /// <summary>
        /// Raised once for each client connection, with the options of that connection.
        /// </summary>
        event EventHandler<ConnectionEventArgs> ClientAccepted;
        event EventHandler<ConnectionEventArgs> ClientDisconnected;
    }

    /// <summary>
    /// Strongly typed Start, so callers need no cast.
    /// </summary>
    public interface IMessageServer<in TServerOptions> : IMessageServer
        where TServerOptions : IServerOptions
    {
        void Start([NotNull] TServerOptions serverOptions);
    }

    /// <summary>
    /// Maps to/from string (this definition is similar to a serializer) ensuring ASCII protocol compliance.
    /// Used in text serializers to abstract commands/queries from its textual (ASCII) representation.
    /// May use dependency injection.
    /// </summary>
    public interface ITextMessageMapper
    {
        [NotNull]
        TextProtocolConfiguration Config { get; }

        /// <summary>
        /// Implementation for handling accepted server connections.
        /// </summary>
        void InitializeForServer([NotNull] IServerEventSubscriber eventSubscriber);

        /// <summary>
        /// Both directions must match each other so that a mapped message can be read back.
        /// </summary>
        [NotNull]
        SerializationMessage MapStringToMessage([NotNull] string messageString);

        [NotNull]
        string MapMessageToString([NotNull] SerializationMessage serializationMessage);
    }
}
