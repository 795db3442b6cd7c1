/*
 * Opens one TCP connection and hands its network stream to a ClientStreamProcessor, which carries
 * the message traffic while this class relays its events. _tcpClient and _processor are set only
 * after the socket connects, so GetProcessor throws until ConnectAsync has succeeded.
 * WriteTimeoutMs and MaxReceiveTimeMs are read when connecting, so they must be set beforehand.
 * Dispose cancels the token handed to the processor, then disposes the processor and the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Tcp
{
    /// <summary>
    /// TCP message client: requests and replies over the connection, notifications of the server
    /// published on the processor's event aggregator, background ones also over UDP when asked for.
    /// </summary>
    public sealed class TcpMessageClient : IMessageClient<TcpClientOptions>
    {
        private bool _isDisposed;

        private readonly IMessageSerializerFactory _messageSerializerFactory;

        private TcpClient _tcpClient;
        /// <summary>
        /// One source for the whole instance; its token goes to the processor and is cancelled only
        /// in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _processorCts = new CancellationTokenSource();
        private ClientStreamProcessor _processor;

        public ConnectionType ConnectionType => ConnectionType.Tcp;

        public ProtocolConfiguration Config => _messageSerializerFactory.Config;

        /// <summary>
        /// Reports the socket's own Connected flag, so it can stay true for a while after the peer
        /// is gone.
        /// </summary>
        public bool IsConnected => !_isDisposed && (_tcpClient?.Connected ?? false);

        public int WriteTimeoutMs { get; set; } = ConnectionFactory.DefaultClientWriteTimeoutMs;

        public int MaxReceiveTimeMs { get; set; } = ConnectionFactory.DefaultClientMaxReceiveTimeMs;

        public Exception ErrorException => _processor?.ErrorException;

        // Created by ConnectionFactory only, as ComMessageClient.
        internal TcpMessageClient(IMessageSerializerFactory messageSerializerFactory)
        {
            _messageSerializerFactory = messageSerializerFactory ?? throw new ArgumentNullException(nameof(messageSerializerFactory));
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(TcpMessageClient));
        }

        public IClientStreamProcessor GetProcessor()
        {
            CheckNotDisposed();
            // Null before a successful ConnectAsync, including after a failed one.
            return _processor ?? throw new InvalidOperationException("TCP Client is not connected.");
        }

        public Task ConnectAsync(IClientOptions options, CancellationToken ct = default)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The non-generic overload only type-checks and forwards; a SerialPortOptions here
            // throws ArgumentException.
            if (options is not TcpClientOptions tcpOptions)
                throw new ArgumentException($"Type of {nameof(options)} must be {nameof(TcpClientOptions)}, got {options.GetType().Name} type.", nameof(options));

            return ConnectAsync(tcpOptions, ct);
        }

        /// <summary>
        /// One connection per instance; a failed connect can be retried.
        /// </summary>
        public async Task ConnectAsync(TcpClientOptions options, CancellationToken ct = default)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            CheckNotDisposed();

            // Because _tcpClient is assigned only after the connect succeeds, a failed or
            // cancelled attempt leaves it null and a retry is allowed.
            if (_tcpClient != null)
                throw new InvalidOperationException("TCP client already connected.");

            // NoDelay sends small messages without Nagle buffering; SendTimeout copies
            // WriteTimeoutMs now, so later changes to the property do not affect this connection.
            var tcpClient = new TcpClient { NoDelay = true, SendTimeout = WriteTimeoutMs };
            try
            {
                await tcpClient.ConnectAsync(options.HostName, options.PortNumber, ct).ConfigureAwait(false);
            }
            catch
            {
                // The half-made socket is released before the exception propagates, so nothing
                // leaks on a failed attempt.
                tcpClient.Dispose();
                throw;
            }

            _tcpClient = tcpClient;
            // The UDP side channel is bound to the same local port number as the TCP connection;
            // TryCreateDatagramService returns null if datagrams are off or the port is taken.
            var datagramService = options.TryCreateDatagramService(((IPEndPoint)tcpClient.Client.LocalEndPoint).Port);
            // No serial port is passed, so line-based protocols read from the network stream;
            // MaxReceiveTimeMs is copied once here.
            _processor = new ClientStreamProcessor(_messageSerializerFactory, tcpClient.GetStream(), null, datagramService, _processorCts.Token)
            {
                MaxReceiveTimeMs = MaxReceiveTimeMs
            };
            _processor.ErrorOccurred += (s, e) => ErrorOccurred?.Invoke(s, e);
            // ErrorOccurred keeps the processor as sender, while ServerDisconnected is re-raised
            // with this client as sender.
            _processor.ServerDisconnected += (s, e) => ServerDisconnected?.Invoke(this, e);
            // Not awaited; failures come back through ErrorOccurred and ErrorException.
            _processor.RunToCompletionAsync();
        }

        public event EventHandler ErrorOccurred;

        public event EventHandler ServerDisconnected;

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Cancelling first lets the running processor loop stop before its stream is disposed
            // under it.
            _processorCts.Cancel();
            _processor?.Dispose();
            _tcpClient?.Dispose();

            // Set last, so a second Dispose returns early and nothing is disposed twice.
            _isDisposed = true;
        }
    }
}
