/*
 * Accepts TCP connections on one port and serves each one on its own thread-pool task. Plain TCP
 * connections get a ServerStreamProcessor over the network stream, with an optional UDP datagram
 * service. In WebSocket mode, the first HTTP request decides the handling: serve an HTML file,
 * answer not found, attach the socket to a per-key image distributor, or run a processor over a
 * WebSocket adapter. Start creates the listener, a fresh cancellation source and the accept loop.
 * StopAsync cancels that source, which stops the listener, and the continuation
 * ProcessServerStopped then disposes the distributors and clears the listener that IsRunning
 * reads. Faults from the accept loop or any connection task land in ErrorException and raise
 * ErrorOccurred.
 */
using JetBrains.Annotations;
using MediatR;
using Ninja.WebSockets;
using Prism.Events;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;
using Utility.Messaging.Tcp.Ws;
using Utility.Messaging.Utilities;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Utility.Messaging.Tcp
{
    /// <summary>
    /// Implementation of a message-based server using MediatR and Prism.Event projects.
    /// 
    /// <para>
    /// Supports broadcasting, efficient listening of internal events, request-response and stateless messaging, background datagram notification.
    /// Interaction via INotification, IRequest and IRequest{TResponse} requests from MediatR, see their respective interfaces.
    /// </para>
    /// 
    /// <para>
    /// To listen to internal events of another party, use IEventAggregator from Prism.Event.
    /// Example: _eventAggregator.GetEvent{TMessage}().Subscribe(Handler);
    /// When event arrives, it will be sent to the other party to be handled there. Make sure any received data is copied if you save for later.
    /// </para>
    /// </summary>
    public sealed class TcpMessageServer : IMessageServer<TcpServerOptions>, IDisposable
    {
        /// <summary>
        /// Set only by Dispose, and checked by Start and StopAsync through CheckNotDisposed.
        /// </summary>
        private bool _isDisposed;

        private readonly IMessageSerializerFactory _messageSerializerFactory;
        private readonly IMediator _mediator;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Non-null from Start until ProcessServerStopped. It is volatile because the calling
        /// thread writes it, while thread-pool threads of the accept loop and its continuation read
        /// and clear it.
        /// </summary>
        private volatile TcpListener _tcpServer;

        /// <summary>
        /// Created in Start only in WebSocket mode, then disposed and cleared in
        /// ProcessServerStopped; cam WebSockets are registered here by endpoint key.
        /// </summary>
        private WebSocketMessageDistributorCollection _webSocketDistributors;

        /// <summary>
        /// Passed as the second argument of the distributor collection created in Start.
        /// </summary>
        public const int MaxWebSocketCameraCount = 16;

        private const bool IsWebSocketStreamBinary = true;

        /// <summary>
        /// Shared by all instances; it parses the HTTP header and performs the WebSocket handshake
        /// in TryUpgradeToWebSocket.
        /// </summary>
        private static readonly WebSocketServerFactory WebSocketServerFactory = new WebSocketServerFactory();

        /// <summary>
        /// Null when the server is stopped or WebSocket mode is off, because it exposes the field
        /// directly.
        /// </summary>
        public IMessageDistributorCollection MessageDistributors => _webSocketDistributors;

        /// <summary>
        /// Logger of all messages incoming to and outgoing from this server. Can be used for advanced debugging.
        /// Do not modify the config of this logger for performance considerations.
        /// <code>LogLevel</code> must be set to <code>LogLevel.Trace</code> to capture all streamed data.
        /// <note type="note">
        /// Note, that log file size will grow very quickly, especially if streaming big serialized data chunks.
        /// </note>
        /// </summary>
        public ILogger RawMessagesLog { get; set; }

        public ConnectionType ConnectionType => ConnectionType.Tcp;

        /// <inheritdoc />
        public ProtocolConfiguration Config => _messageSerializerFactory.Config;

        /// <summary>
        /// Indicates whether server is currently running.
        /// </summary>
        public bool IsRunning => _tcpServer != null;

        /// <summary>
        /// Inner exception of the latest faulted accept loop or connection task; a later fault
        /// overwrites an earlier one, and Start resets it to null.
        /// </summary>
        public Exception ErrorException { get; private set; }

        /// <summary>
        /// Replaced on every Start, so StopAsync and Dispose cancel only the most recent run.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Starts as a completed task, so StopAsync before any Start returns at once. After Start
        /// it holds the ContinueWith task, so awaiting it also waits for ProcessServerStopped.
        /// </summary>
        private volatile Task _mainServerTask = Task.CompletedTask;

        /// <summary>
        /// Gets at set how long to wait when sending large messages, in ms. Defaults to 2000ms.
        /// </summary>
        public int WriteTimeoutMs { get; set; } = 2000;

        /// <summary>
        /// All three dependencies are required and are shared by every connection's processor.
        /// </summary>
        internal TcpMessageServer(IMessageSerializerFactory messageSerializerFactory,
            IMediator mediator,
            IEventAggregator eventAggregator)
        {
            _messageSerializerFactory = messageSerializerFactory ?? throw new ArgumentNullException(nameof(messageSerializerFactory));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(TcpMessageServer));
        }

        /// <summary>
        /// Non-generic entry point; it forwards to the typed overload and rejects null or any other
        /// options type.
        /// </summary>
        public void Start(IServerOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            if (options is TcpServerOptions tcpOptions)
                Start(tcpOptions);
            else
                throw new ArgumentException($"Type of {nameof(options)} must be {nameof(TcpServerOptions)}, got {options.GetType().Name} type                                  .", nameof(options));
        }

        public void Start(TcpServerOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            CheckNotDisposed();

            // The distributor check also refuses a restart in WebSocket mode while the previous
            // run's collection has not yet been cleared by the stop continuation.
            if ((_tcpServer != null) || (options.UseWebSocket && _webSocketDistributors != null))
                throw new InvalidOperationException("TCP Server already running.");

            // Listens on every local IPv4 address and turns off Nagle buffering on the listening
            // socket.
            var servertmp = new TcpListener(IPAddress.Any, options.PortNumber) {Server = {NoDelay = true}};

            // If the port cannot be bound, this throws before any field changes, so the server
            // stays stopped.
            servertmp.Start();

            // A new source is needed before the loop captures its token, because the previous one
            // may already be cancelled.
            _cts = new CancellationTokenSource();
            _tcpServer = servertmp;
            ErrorException = null;

            if (options.UseWebSocket)
                _webSocketDistributors = new WebSocketMessageDistributorCollection(isBinary: IsWebSocketStreamBinary, MaxWebSocketCameraCount);

            // ContinueWith runs whether the loop completes, faults or is cancelled, so
            // ProcessServerStopped releases the listener in each case.
            _mainServerTask = Task.Run(() => StartAcceptingConnectionsAsync(options, _cts.Token), _cts.Token)
                                  .ContinueWith(ProcessServerStopped);
        }

        /// <summary>
        /// Each accepted client gets the current WriteTimeoutMs as its send timeout and its own
        /// task, so a slow connection never blocks accepting the next one.
        /// </summary>
        private async Task StartAcceptingConnectionsAsync(TcpServerOptions options, CancellationToken ct)
        {
            Log.Info($"Listening: {options}");
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    if (_tcpServer == null)
                        throw new InvalidOperationException(
                            $"{nameof(_tcpServer)} == null; Because the logic of the program does not allow it.");

                    // Cancellation stops the listener inside AcceptAsync, which then throws
                    // OperationCanceledException, handled below as a normal end.
                    var client = await AcceptAsync(_tcpServer, ct).ConfigureAwait(false);
                    client.SendTimeout = WriteTimeoutMs;

                    // Not awaited: each connection reports its own fault through
                    // ProcessConnectionStopped, and the shared token lets StopAsync reach every
                    // processor.
                    Task.Run(() => ProcessConnectionAsync(client, options, ct), ct)
                        .ContinueWith(ProcessConnectionStopped);
                }

                Log.Debug("Cancellation requested, ended connection accepting loop.");
            }
            catch (OperationCanceledException) when(ct.IsCancellationRequested)
            {
                // Any other exception escapes, faults the loop task and is reported by
                // ProcessServerStopped.
                Log.Info("Listening canceled.");
            }
        }

        private static TcpClientOptions GetRemoteTcpClientOptions(TcpClient tcpClient, TcpServerOptions serverOptions)
        {
            var endPoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;

            return new TcpClientOptions(endPoint.Address.ToString(), endPoint.Port,
                                        serverOptions.UseDatagramForBackgroundNotifications)
            {
                HttpFilePath = serverOptions.HttpFilePath,
                UseWebSocket = serverOptions.UseWebSocket,
                WebSocketKeepAliveIntervalSec = serverOptions.WebSocketKeepAliveIntervalSec
            };
        }

        private async Task ProcessConnectionAsync(TcpClient tcpClient, TcpServerOptions serverOptions,
                                                  CancellationToken ct)
        {
            var remoteEndPoint = GetRemoteTcpClientOptions(tcpClient, serverOptions);

            // In WebSocket mode every connection, including plain HTTP requests, goes through the
            // handshake path.
            if (serverOptions.UseWebSocket)
            {
                var wsOptions = serverOptions.GetWebSocketOptions();
                await ProcessWebSocketConnectionAsync(tcpClient, remoteEndPoint, wsOptions, ct).ConfigureAwait(false);
            }
            else
            {
                Log.Info($"{nameof(TcpClient)} Accepted: {remoteEndPoint}");
                ClientAccepted?.Invoke(this, new ConnectionEventArgs(remoteEndPoint));

                // The usings dispose in reverse: processor, datagram service, stream, then client,
                // so the processor stops before its stream closes. The datagram service targets
                // the peer's address and reuses this server's local port number.
                using (tcpClient)
                using (var stream = tcpClient.GetStream())
                using (var datagramService = remoteEndPoint.TryCreateDatagramService(((IPEndPoint) tcpClient.Client.LocalEndPoint).Port))
                using (var processor = new ServerStreamProcessor(_messageSerializerFactory, stream, _mediator, _eventAggregator,
                                                                 null, datagramService, ct)
                       {RawMessagesLog = RawMessagesLog})
                {
                    // Main loop.
                    await processor.RunToCompletionAsync().ConfigureAwait(false);
                }

                // Reached only when the processor returns normally; if it throws, no disconnect
                // event fires and the fault goes to ProcessConnectionStopped instead.
                Log.Info($"{nameof(TcpClient)} Disconnected: {remoteEndPoint}");
                ClientDisconnected?.Invoke(this, new ConnectionEventArgs(remoteEndPoint));
            }
        }

        /// <summary>
        /// Reads one HTTP request and dispatches on the parsed endpoint type. Every case except cam
        /// closes the stream and client on exit.
        /// </summary>
        private async Task ProcessWebSocketConnectionAsync(TcpClient tcpClient, TcpClientOptions remoteOptions,
                                                           WebSocketServerOptions options, CancellationToken ct)
        {
            // Check if this stream is a WebSocket stream or a plain TCP stream. Process accordingly.

            var disposeUponExit = true; // WebSocket usage will keep stream open.

            // The outer finally closes the client and the inner finally closes the stream, both
            // skipped once a cam socket has taken ownership.
            try
            {
                var stream = tcpClient.GetStream();

                try
                {
                    // The socket is non-null only after a completed WebSocket handshake; plain
                    // HTTP returns null with the endpoint type.
                    var (socket, endPointType, endPointKey) = await TryUpgradeToWebSocket(stream, options, ct).ConfigureAwait(false);

                    switch (endPointType)
                    {
                        // A plain GET of the base path writes the configured HTML file straight
                        // onto the TCP stream.
                        case EndPointType.Base:
                            Log.Debug($"Sending HTML file over HTTP: {remoteOptions.HttpFilePath}");
                            await SimpleHttpHelper.TrySendHtmlFileAsync(stream, remoteOptions.HttpFilePath).ConfigureAwait(false);
                            break;

                        case EndPointType.Favicon:
                            await SimpleHttpHelper.SendNotFound(stream).ConfigureAwait(false);
                            break;

                        // The key parsed from the request path selects the distributor that will
                        // receive this socket.
                        case EndPointType.Cam:
                            if (socket == null)
                                throw new InvalidOperationException(
                                    "WebSocket must be connected at this point.");
                            if (_webSocketDistributors == null)
                                throw new InvalidOperationException("_webSocketDistributors == null; Because the logic of the program does not allow it.");

                            var websocketUriCam = remoteOptions.GetWebSocketUri(endPointType, endPointKey);

                            _webSocketDistributors.GetDistributor(endPointKey)
                                                  .AddWebSocket(websocketUriCam, socket);
                            Log.Debug($"Currently Connected Streams: {_webSocketDistributors}");

                            // The distributor now owns the socket, stream and client, so the
                            // finally blocks must leave them open.
                            disposeUponExit = false;
                            break;

                        // Command WebSockets run a full processor without a datagram service, and
                        // this method returns only after that processor ends.
                        case EndPointType.Cmd:
                            if (socket == null)
                                throw new InvalidOperationException(
                                    "WebSocket must be connected at this point.");

                            Log.Info($"WebClient Accepted: {remoteOptions}");
                            ClientAccepted?.Invoke(this, new ConnectionEventArgs(remoteOptions));

                            using (socket)
                            using (var streamAdapter = new WebSocketStreamAdapter(socket, _messageSerializerFactory.Config.IsBinary))
                            using (var processor = new ServerStreamProcessor(_messageSerializerFactory, streamAdapter, _mediator, _eventAggregator,
                                                                             null, null, ct)
                                   {RawMessagesLog = RawMessagesLog})
                            {
                                // Main loop.
                                await processor.RunToCompletionAsync().ConfigureAwait(false);
                            }

                            Log.Info($"WebClient Disconnected: {remoteOptions}");
                            ClientDisconnected?.Invoke(this, new ConnectionEventArgs(remoteOptions));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("endPoint");

                        // Covers non-GET requests and unknown GET paths; the finally blocks then
                        // close the connection.
                        case EndPointType.Unknown:
                            // No need for any extra logging, just close the stream.
                            break;
                    }
                }
                finally
                {
                    if (disposeUponExit)
                        stream.Dispose();
                }
            }
            finally
            {
                if (disposeUponExit)
                    tcpClient.Dispose();
            }
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(TcpMessageServer));

        /// <summary>
        /// If stream is a valid websocket session, upgrade to websocket and return it, alongside its parse endpoint (mostly 'cam' or 'cmd' websockets), otherwise if stream is valid http, return null and the parsed EndPointType.
        /// null socket means either invalid or disconnected clients>sockets, therefore dispose or gracefully handle the stream in that case.
        /// An exception means a fatal protocol error and must be handled.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="options"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private static async Task<(WebSocket socket, EndPointType endPointType, int endPointKey)> TryUpgradeToWebSocket(
            Stream stream, WebSocketServerOptions options, CancellationToken ct)
        {
            // Consumes the request header from the stream, so the caller's later response
            // continues on the same stream.
            var httpContext = await WebSocketServerFactory.ReadHttpHeaderFromStreamAsync(stream, ct)
                                                          .ConfigureAwait(false);

            // A null path produces Unknown with key 0, which the caller treats as "just close".
            if (httpContext.Path == null)
            {
                Log.Info($"Only HTTP GET is supported, client sent: {httpContext.HttpHeader}.");
                return (null, EndPointType.Unknown, 0);
            }

            var endPointType = EndPointParser.ParsePath(httpContext.Path, out var endPointKey);

            // For a non-upgrade request the caller gets the parsed type back to answer over HTTP,
            // for example (null, Favicon, key).
            if (!httpContext.IsWebSocketRequest)
            {
                if (endPointType == EndPointType.Unknown)
                    Log.Info($"HTTP GET endpoint is unknown: {httpContext.Path}.");

                return (null, endPointType, endPointKey);
            }

            // Only Cmd and Cam may be upgraded. The throws fault this connection's task, set
            // ErrorException and raise ErrorOccurred, while the server keeps accepting.
            var endPointDescription = endPointType switch
            {
                EndPointType.Unknown => throw new NotSupportedException($"WebSocket endpoint not supported: {httpContext.Path}"),
                EndPointType.Base => throw new NotSupportedException($"WebSocket endpoint not supported: {httpContext.Path}"),
                EndPointType.Favicon => throw new NotSupportedException($"WebSocket endpoint not supported: {httpContext.Path}"),
                EndPointType.Cmd => "commands/queries",
                EndPointType.Cam => "image streaming",
                _ => throw new InvalidOperationException($"Unknown WebSocket endpoint: {httpContext.Path}")
            };

            Log.Debug($"HTTP header has requested an upgrade to WebSocket protocol ({endPointDescription}). Negotiating WebSocket handshake.");

            var socket = await WebSocketServerFactory.AcceptWebSocketAsync(httpContext, options, ct)
                                                     .ConfigureAwait(false);

            return (socket, endPointType, endPointKey);
        }

        /// <summary>
        /// Continuation of every connection task; completed or cancelled connections report
        /// nothing.
        /// </summary>
        private void ProcessConnectionStopped(Task connectionTask)
        {
            if (connectionTask.IsFaulted)
            {
                ErrorException = connectionTask.Exception?.InnerException;
                ErrorOccurred?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs once per Start, after the accept loop ends for any reason.
        /// </summary>
        private void ProcessServerStopped(Task acceptingTask)
        {
            if (_tcpServer == null)
                throw new InvalidOperationException($"{nameof(_tcpServer)} == null; Because the logic of the program does not allow it.");

            _webSocketDistributors?.Dispose();
            _webSocketDistributors = null;

            // Could have been disposed before, but undefined behaviour if method called twice.
            _tcpServer.Stop();
            // Clearing the field makes IsRunning false and lets Start succeed again. ServerStopped
            // is raised last, so a handler may restart the server.
            _tcpServer = null;

            Log.Info("Stopped.");
            // A cancelled loop is not faulted, so a normal StopAsync raises only ServerStopped.
            if (acceptingTask.IsFaulted)
            {
                ErrorException = acceptingTask.Exception?.InnerException;
                ErrorOccurred?.Invoke(this, EventArgs.Empty);
            }

            ServerStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the server and cancels all async operations that it can cancel.
        /// <para>
        /// Note that TCP server may be restarted from e.g. ServerStopped event, but prior ContinueWith will also be executed before.
        /// </para>
        /// </summary>
        public Task StopAsync()
        {
            CheckNotDisposed();

            // Cancelling runs listener.Stop through the registration in AcceptAsync, which
            // unblocks the pending accept.
            _cts.Cancel();

            // If ProcessServerStopped throws, the returned task is faulted.
            return _mainServerTask;
        }

        /// <summary>
        /// AcceptTcpClientAsync takes no token, so a cancellation registration stops the listener
        /// to end the wait; the registration is removed once an accept returns.
        /// </summary>
        private static async Task<TcpClient> AcceptAsync(TcpListener listener, CancellationToken ct)
        {
            // Checked first because registering on an already cancelled token would run
            // listener.Stop synchronously.
            ct.ThrowIfCancellationRequested();

            using (ct.Register(listener.Stop))
            {
                try
                {
                    // Depending on timing, stopping the listener ends the accept with an
                    // interrupted SocketException or an ObjectDisposedException; both are turned
                    // into cancellation.
                    return await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (SocketException se) when(se.SocketErrorCode == SocketError.Interrupted)
                {
                    throw new OperationCanceledException(
                        $"{nameof(TcpMessageServer)} has been disposed to cancel accepting clients.");
                }
                catch (ObjectDisposedException) when(ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException(
                        $"{nameof(TcpMessageServer)} has been disposed to cancel accepting clients.");
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread after each run's cleanup.
        /// </summary>
        public event EventHandler ServerStopped;
        public event EventHandler ErrorOccurred;
        /// <summary>
        /// Raised for plain TCP clients and command WebSockets only; cam WebSockets and HTTP
        /// requests do not raise it.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ClientAccepted;
        public event EventHandler<ConnectionEventArgs> ClientDisconnected;


        /// <summary>
        /// Only cancels the current run; listener cleanup still happens asynchronously in
        /// ProcessServerStopped.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _cts.Cancel();
            _isDisposed = true;
        }
    }
}
