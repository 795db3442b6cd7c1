/*
 * Acts as the listening side of a TCP link: it binds a port on all interfaces, accepts clients in
 * a background loop, and writes delimited UTF-8 messages to the most recently accepted client.
 * Open starts the listener and the loop. Close cancels the loop, releases the stream, client and
 * listener, and resets every field, so the same instance can be opened again. The connection
 * counts as open without any client connected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace SyncApp.Domain.Services.Connections
{
    public class TcpServerConnection : ITcpConnection
    {
        private readonly ILogger _logger;
        private TcpListener? _listener;
        private TcpClient? _client;
        private NetworkStream? _stream;
        private CancellationTokenSource? _cts;
        private string? _endPoint;

        public TcpServerConnection(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// True once the listener socket is bound, whether or not a client is connected.
        /// </summary>
        public bool IsOpen => _listener?.Server.IsBound ?? false;

        public string EndPoint => _endPoint ?? string.Empty;

        public bool HasClient
        {
            get
            {
                if (_client is TcpClient client && client.Connected && _stream is NetworkStream stream && stream.CanWrite)
                {
                    // A 1-microsecond Poll with SelectRead is true when data is waiting or the
                    // peer has closed. So a false poll means still connected, a true poll with
                    // bytes Available means data is pending, and a true poll with zero bytes means
                    // the peer has gone.
                    return !client.Client.Poll(1, SelectMode.SelectRead) || (client.Available > 0);
                }

                return false;
            }
        }

        public async Task OpenAsync(string endPoint)
        {
            // CloseAsync resets _listener to null, so reopening after a close passes this check.
            if (_listener != null)
            {
                throw new InvalidOperationException("TCP server is already open.");
            }

            // The endpoint is only a port number: for example, "5000" listens on port 5000 on
            // every interface, and host names are rejected.
            if (!int.TryParse(endPoint, out int port))
            {
                throw new ArgumentException("Invalid endpoint format. Use just the port number as string.");
            }

            _endPoint = port.ToString();

            try
            {
                _listener = new TcpListener(IPAddress.Any, port);
                _listener.Start();

                _cts = new CancellationTokenSource();
                var token = _cts.Token;

                // The loop runs detached; the token is what lets CloseAsync stop it.
                _ = Task.Run(() => AcceptClientLoopAsync(token), token);
            }
            catch (Exception ex)
            {
                await CloseAsync().ConfigureAwait(false);
                throw new InvalidOperationException($"Failed to start TCP server on {endPoint}.", ex);
            }
        }

        public async Task CloseAsync()
        {
            try
            {
                if (_cts != null)
                {
                    // Cancelling makes the pending AcceptTcpClientAsync throw
                    // OperationCanceledException, which the loop's filter does not catch, so the
                    // loop ends.
                    await _cts.CancelAsync().ConfigureAwait(false);
                }

                _cts?.Dispose();
                _stream?.Close();
                _client?.Close();
                _listener?.Stop();
            }
            catch (Exception ex)
            {
                // Close errors are logged, not thrown, and the finally block resets the state
                // regardless.
                _logger.Warning(ex, "Failed to close TCP server on {endPoint:l}.", _endPoint);
            }
            finally
            {
                _cts = null;
                _stream = null;
                _client = null;
                _listener = null;
                _endPoint = null;
            }
        }

        private async Task AcceptClientLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var client = await _listener!.AcceptTcpClientAsync(token).ConfigureAwait(false);
                    // Each new client replaces the previous one in _client and _stream, so sends
                    // go to the latest client.
                    _client = client;
                    _client.NoDelay = true;
                    _stream = client.GetStream();

                    _logger.Debug("Client connected from {RemoteEndPoint:l} [{endPoint:l}].", client.Client.RemoteEndPoint, _endPoint);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Errors other than cancellation are logged, and the loop keeps accepting.
                    _logger.Error(ex, "TCP accept error [{endPoint:l}].", _endPoint);
                }
            }
        }

        public async Task SendAsync(string message)
        {
            var stream = _stream;
            if (stream?.CanWrite != true)
            {
                throw new InvalidOperationException($"TCP stream is not available or not writable [{_endPoint}].");
            }

            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(message + ITcpConnection.MessageDelimiter);
                await _stream.WriteAsync(buffer).ConfigureAwait(false);
                await _stream.FlushAsync().ConfigureAwait(false);

                _logger.Debug("Sent [{endPoint:l}]: {message}", _endPoint, message);
            }
            catch (Exception ex)
            {
                // Write failures are logged and swallowed, so the caller's task completes normally
                // even when nothing was sent.
                _logger.Warning(ex, "Failed to send message to TCP client [{endPoint:l}].", _endPoint);
            }
        }
    }
}
