/*
 * Keeps a lock-guarded list of WebSockets paired with their remote URIs and broadcasts each
 * message to all of them as one complete text or binary frame, the type chosen at construction.
 * Adding a socket starts a background receive loop whose only job is to notice a close message or
 * an error and then hand the socket to RemoveSocketsSafe. Broadcasts work on a snapshot taken
 * under the lock, so sockets can be added or dropped while a send pass runs; sockets found closed
 * or failing are removed after the pass. Dispose marks the instance, empties the list, cancels the
 * receive loops and closes every socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Utils.Logger;

namespace Utility.Messaging.Tcp.Ws
{
    internal sealed partial class WebSocketMessageDistributor : IMessageDistributor
    {
        // It is always true because expected input messages are small and *complete* when sent at once.
        private const bool EndOfMessage = true;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(WebSocketMessageDistributor));

        /// <summary>
        /// Guards _webSockets and _disposed; sending and closing sockets happen outside it.
        /// </summary>
        private readonly object _lockObject = new object();

        // Used to cancel loop that checks whether the WebSocket has received close message.
        private readonly CancellationTokenSource _receiveCts = new CancellationTokenSource();
        
        private bool _disposed;

        /// <summary>
        /// Each socket is stored with its URI so that logs and removal can name the endpoint.
        /// </summary>
        private readonly List<(Uri RemoteUri, WebSocket WebSocket)> _webSockets = new List<(Uri, WebSocket)>();
        
        private readonly WebSocketMessageType _messageType;

        /// <summary>
        /// Position of this distributor in its owning collection; here it is used only in ToString.
        /// </summary>
        public int Index { get; }

        public int Count
        {
            get
            {
                lock (_lockObject)
                {
                    return _webSockets.Count;
                }
            }
        }

        public WebSocketMessageDistributor(int index, bool isBinary)
        {
            Index = index;
            // Every frame sent by SendToAllAsync uses this type, so one distributor never mixes
            // text and binary frames.
            _messageType = isBinary ? WebSocketMessageType.Binary : WebSocketMessageType.Text;
        }

        public void AddWebSocket(Uri remoteUri, WebSocket webSocket)
        {
            // https://websocket.org/guides/languages/csharp/
            // Other side should make sure to receive buffer (!!!), see example "Processing Incoming Messages".
            // https://stackoverflow.com/a/63867738
            lock (_lockObject)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(WebSocketMessageDistributor));
                }

                _webSockets.Add((remoteUri, webSocket));
            }

            // The receive loop is started after the lock is released and is not awaited. All loops
            // share _receiveCts.Token, so Dispose ends them together.
            Log.Info($"Added WebSocket client for image streaming: {remoteUri}");
            // Since we have no intent to handle incoming data, we'll run the infinite loop in the background.
            _ = CloseResponseLoopAsync(remoteUri, webSocket, _receiveCts.Token);
        }

        /// <summary>
        /// Drains incoming frames only to detect closure: data frames are logged and ignored, and a
        /// Close frame, cancellation, disposal or any other error ends the loop.
        /// </summary>
        private async Task CloseResponseLoopAsync(Uri remoteUri, WebSocket ws, CancellationToken ct)
        {
            try
            {
                // Zero-length buffer receives might hang; for example, in .NET 8, see https://github.com/dotnet/runtime/issues/96379
                // The used length is arbitrary, just set to something "big enough".
                var buffer = new byte[1024];
                // The same buffer is reused for every receive; payload bytes are never inspected,
                // only the message type.
                var segment = new ArraySegment<byte>(buffer);
                // The loop also ends as soon as the socket leaves the Open state, for example
                // after either side closes it.
                while (!ct.IsCancellationRequested && ws.State == WebSocketState.Open)
                {
                    var recvResult = await ws.ReceiveAsync(segment, ct).ConfigureAwait(false);
                    if (recvResult.MessageType == WebSocketMessageType.Close)
                    {
                        Log.Debug($"WebSocket Received CloseStatus={recvResult.CloseStatus} {recvResult.CloseStatusDescription} for {remoteUri}");
                        break;
                    }
                    else
                    {
                        // Must respond to client messages when actually used (commands, ...)!
                        Log.Info($"Server does not respond to client messages on this end-point: {recvResult.MessageType}");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug($"Websocket streaming has been cancelled: {remoteUri}");
            }
            catch (ObjectDisposedException)
            {
                Log.Debug($"Websocket streaming has been interrupted via dispose: {remoteUri}");
            }
            catch (Exception ex)
            {
                Log.Warn("Server WebSocket response loop ended unexpectedly.", ex);
            }

            // Reached on every exit path, because all exceptions are caught above, so each socket
            // added is eventually passed here.
            RemoveSocketsSafe(new[] { (remoteUri, ws) });
        }

        public async Task SendToAllAsync(ArraySegment<byte> message, CancellationToken ct)
        {
            List<(Uri, WebSocket)>? socketsToRemove = null;

            List<(Uri RemoteUri, WebSocket WebSocket)> copiedSockets;
            lock (_lockObject)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(WebSocketMessageDistributor));
                }

                // Taking a snapshot lets the sends be awaited without holding the lock.
                copiedSockets = _webSockets.ToList();
            }

            // Sockets receive the message one after another in list order, so a slow socket delays
            // those after it.
            foreach (var (uri, socket) in copiedSockets)
            {
                try
                {
                    if (socket.State == WebSocketState.Open)
                    {
                        await socket.SendAsync(message, _messageType, endOfMessage: EndOfMessage, ct).ConfigureAwait(false);
                    }
                    else
                    {
                        // The websocket has disconnected, mark it for removal
                        AddToRemoveList(uri, socket);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including cancellation through ct, marks only this socket for
                    // removal, and the loop goes on to the next one.
                    AddToRemoveList(uri, socket);
                    Log.Warn($"Failed to send data to: {uri}]", ex);
                }
            }

            // Example: with three sockets where the second is no longer Open, the first and third
            // get the message and only the second is removed.
            if (socketsToRemove != null)
            {
                RemoveSocketsSafe(socketsToRemove);
            }

            // Creates the list lazily, so a pass with no failures allocates nothing extra.
            void AddToRemoveList(Uri uri, WebSocket socket)
            {
                if (socketsToRemove == null)
                {
                    socketsToRemove = new List<(Uri, WebSocket)>();
                }

                socketsToRemove.Add((uri, socket));
            }
        }

        public void Dispose()
        {
            List<(Uri, WebSocket)> socketsCopy;
            lock (_lockObject)
            {
                if (_disposed)
                {
                    return;
                }

                // Set under the lock so that concurrent AddWebSocket and SendToAllAsync calls see
                // it and throw ObjectDisposedException.
                _disposed = true;

                socketsCopy = _webSockets.ToList();
                _webSockets.Clear();
            }

            // Stops the background receive loops; each then hands its socket to RemoveSocketsSafe
            // after the list has already been cleared here.
            _receiveCts.Cancel();
            _receiveCts.Dispose();

            foreach (var (_, socket) in socketsCopy)
            {
                // Closing runs outside the lock; TryCloseAndDispose may only start an asynchronous
                // close and returns without waiting.
                WebSocketStreamAdapter.TryCloseAndDispose(socket);
            }
        }

        public override string ToString()
        {
            return $"Distributor=[{Index}] ConnectedEndPoints={Count}";
        }
    }
}
