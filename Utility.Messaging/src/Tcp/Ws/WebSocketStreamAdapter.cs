/*
 * Presents a WebSocket as a non-seekable Stream so that stream-based code can exchange messages
 * over it. Reads gather the frames of one WebSocket message into the caller's buffer and treat
 * close or disposal as end of stream. Writes are buffered in a MemoryStream: each new write first
 * sends what was buffered as a non-final fragment, and Flush sends the rest as the final fragment,
 * so a message is complete only after Flush. Disposing closes and disposes the socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Utils.Logger;

namespace Utility.Messaging.Tcp.Ws
{
    internal class WebSocketStreamAdapter : Stream
    {
        // Reasonable limit (according to the documentation): https://learn.microsoft.com/en-us/dotnet/api/system.net.websockets.websocket.sendasync 
        private const int MaxWebSocketMessageSize = 1024 * 1024 * 16; // 16MB
        
        private static readonly ILogger Log = LogManager.GetLogger(typeof(WebSocketStreamAdapter));

        private volatile bool _isDisposed;

        /// <summary>
        /// Avoid excessive WebSocket message sizes (if causing exception sending mul-part [not sent at once]).
        /// See entry documentation in <see cref="MaxWebSocketMessageSize"/>
        /// </summary>
        private int _totalLength;

        private readonly WebSocket _webSocket;

        private readonly bool _isBinary;

        // https://learn.microsoft.com/en-us/dotnet/api/system.net.websockets.websocket.sendasync
        // Only a single outstanding send operation is allowed at any given time.
        private readonly MemoryStream _memoryStream = new MemoryStream(capacity:4096);
        
        /// <summary>
        /// Both follow the socket state, so they turn false once the socket is no longer Open.
        /// </summary>
        public override bool CanRead => _webSocket.State == WebSocketState.Open;

        public override bool CanWrite => _webSocket.State == WebSocketState.Open;

        public override bool CanSeek => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public WebSocketStreamAdapter(WebSocket webSocket, bool isBinary)
        {
            _webSocket = webSocket;
            _isBinary = isBinary;
        }

        private void ThrowOnDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(WebSocketStreamAdapter));
            }
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            ThrowOnDisposed();
            if (_webSocket.State != WebSocketState.Open)
            {
                return 0; // Simulate end of stream if closed
            }

            var totalRead = 0;
            // Example: with count 100 and frames of 40 and 30 bytes, where the second ends the
            // message, the method returns 70. A message longer than count fills the buffer, and
            // later reads return the rest.
            while (totalRead < count)
            {
                var segment = new ArraySegment<byte>(buffer, offset + totalRead, count - totalRead);

                WebSocketReceiveResult result;
                try
                {
                    result = await _webSocket.ReceiveAsync(segment, cancellationToken).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // Bytes already gathered from earlier frames of this read are still
                        // returned.
                        return totalRead; // Treat close as end of stream
                    }
                }
                catch (EndOfStreamException)
                {
                    return 0; // Treat close as end of stream
                }
                catch (ObjectDisposedException) // Not enough for some reason (exceptions escaped).
                {
                    return 0; // Treat disposal as end of stream
                }

                // The frame type must match the mode given at construction; a mismatch throws
                // instead of returning data.
                if (_isBinary)
                {
                    if (result.MessageType != WebSocketMessageType.Binary)
                    {
                        throw new InvalidOperationException($"Expected binary message but got: {result.MessageType}");
                    }
                }
                else
                {
                    if (result.MessageType != WebSocketMessageType.Text)
                    {
                        throw new InvalidOperationException($"Expected text message but got: {result.MessageType}");
                    }
                }

                totalRead += result.Count;
                // A zero-length frame also ends the read, so it cannot spin without making
                // progress.
                if (result.EndOfMessage || result.Count == 0)
                {
                    break; // End of message
                }
            }
            return totalRead;
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // When used together with StreamJsonRpc, the JSON payload is encoded in a single message, and then flushed.
            await SendWebSocketMessage(endOfMessage:false, cancellationToken).ConfigureAwait(false);
            // The new bytes stay buffered until the next write or flush. Example: writes of 10 and
            // then 20 bytes followed by Flush send a 10-byte non-final fragment during the second
            // write, then the 20 bytes as the final fragment.
            _memoryStream.Write(buffer, offset, count);
            _totalLength += count;
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            // Reset before sending, so the size count starts again for the next message.
            _totalLength = 0;
            return SendWebSocketMessage(endOfMessage:true, cancellationToken);
        }

        private async Task SendWebSocketMessage(bool endOfMessage, CancellationToken cancellationToken)
        {
            // With nothing buffered no frame is sent; for example, a second Flush in a row sends
            // nothing.
            if (_isDisposed || _memoryStream.Length == 0)
            {
                return;
            }

            if (_webSocket.State != WebSocketState.Open)
            {
                throw new InvalidOperationException("WebSocket is not open.");
            }

            if (_totalLength > MaxWebSocketMessageSize)
            {
                Log.Warn($"WebSocket message of {_memoryStream.Length}B is larger than " +
                         $"the typically allowed size {MaxWebSocketMessageSize}B. " +
                         $"Trying to send it anyway.");
            }
            
            // Can't dispose the stream as the RPC stream can't be basically closed without disposing core member classes
            //  (slow and awaiting request responses lead to exceptions). The MS extension that worked with a websocket
            //  got somehow worked around this issue as well.
            await _webSocket.SendAsync(
                    new ArraySegment<byte>(_memoryStream.GetBuffer(), 0, (int)_memoryStream.Length),
                    _isBinary ? WebSocketMessageType.Binary : WebSocketMessageType.Text,
                    endOfMessage: endOfMessage,
                    cancellationToken
                )
                .ConfigureAwait(false);
            // Cleared only after the send completes, so the bytes are still buffered if SendAsync
            // throws.
            _memoryStream.SetLength(0);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // The synchronous members block on their async counterparts.
            return ReadAsync(buffer, offset, count).GetAwaiter().GetResult();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteAsync(buffer, offset, count).GetAwaiter().GetResult();
        }

        public override void Flush()
        {
            FlushAsync().GetAwaiter().GetResult();
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // Set first, so repeated Dispose calls do nothing more and later send attempts
                // return early.
                _isDisposed = true;
                if (disposing)
                {
                    TryCloseAndDispose(_webSocket);
                    _memoryStream.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// For an Open socket, sends a close frame without waiting for the peer's reply and
        /// disposes the socket when that send finishes; a socket in any other state is disposed at
        /// once. Exceptions are logged, not thrown.
        /// </summary>
        internal static void TryCloseAndDispose(WebSocket? ws)
        {
            try
            {
                // Will not wait for the remote endpoint to send close message.
                if (ws.State == WebSocketState.Open)
                {
                    ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "WebSocket disposed.", CancellationToken.None)
                        .ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                Log.Warn($"Error when sending close message: {t.Exception?.Flatten()}");
                            }
                            // Runs whether or not sending the close frame failed.
                            ws.Dispose();
                        });
                }
                else
                {
                    ws.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Unexpected exception when disposing WebSocket.", ex);
            }
        }
    }
}
