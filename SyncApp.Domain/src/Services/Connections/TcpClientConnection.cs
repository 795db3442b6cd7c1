/*
 * Implements a one-request-one-reply TCP text protocol. OpenAsync parses an ip:port string and
 * connects, wrapping the network stream in a line writer and reader. SendAndReceiveAsync writes
 * one line and waits for one reply line, and CloseAsync closes everything and resets the fields so
 * the instance can be reopened. No background reader runs, so any line the peer sends unprompted
 * is taken as the reply to the next message.
 */
using System.IO;
using System.Net.Sockets;
using Serilog;

namespace SyncApp.Domain.Services.Connections;

public class TcpClientConnection : ITcpConnection
{
    private readonly ILogger _logger;
    private const int TimeoutMs = 1000;
    private TcpClient? _client;
    private StreamWriter? _writer;
    private StreamReader? _reader;
    private string? _endPoint;

    public bool IsOpen => _client?.Connected == true;

    public string EndPoint => _endPoint ?? string.Empty;

    public TcpClientConnection(ILogger logger)
    {
        _logger = logger;
    }

    public async Task OpenAsync(string endPoint)
    {
        if (_client != null)
        {
            throw new InvalidOperationException("TCP client is already open.");
        }

        // "dev:5025" splits into host "dev" and port 5025. An IPv6 literal or a missing part gives
        // a count other than two and is rejected.
        var parts = endPoint.Split(':', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            throw new ArgumentException("Invalid endpoint format. Use ip:port.");
        }

        string ip = parts[0];
        if (!int.TryParse(parts[1], out var port))
        {
            throw new ArgumentException($"Invalid port number: {parts[1]}");
        }

        // Stored in normalized form, so "dev:05025" is kept as "dev:5025".
        _endPoint = $"{ip}:{port}";

        try
        {
            _client = new TcpClient();
            await _client.ConnectAsync(ip, port).ConfigureAwait(false);

            var stream = _client.GetStream();
            // AutoFlush pushes each line onto the socket as soon as it is written, which the
            // following reply wait depends on.
            _writer = new StreamWriter(stream) { AutoFlush = true, NewLine = ITcpConnection.MessageDelimiter };
            _reader = new StreamReader(stream);
        }
        catch (Exception ex)
        {
            await CloseAsync().ConfigureAwait(false);
            throw new InvalidOperationException($"Failed to connect TCP client to {endPoint}.", ex);
        }
    }

    public Task CloseAsync()
    {
        try
        {
            if (_client == null)
            {
                // Closing an instance that was never opened lands here and is only logged as a
                // warning.
                throw new InvalidOperationException("TCP client is already closed.");
            }

            _writer?.Close();
            _reader?.Close();
            _client?.Close();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Failed to close TCP client connection to {endPoint:l}.", _endPoint);
        }
        finally
        {
            _writer = null;
            _reader = null;
            _client = null;
            _endPoint = null;
        }

        return Task.CompletedTask;
    }

    public async Task<string> SendAndReceiveAsync(string message)
    {
        if (_client == null || _writer == null || _reader == null)
        {
            throw new InvalidOperationException("Connection is not open. Call OpenAsync() before sending commands.");
        }

        try
        {
            // Send
            await _writer.WriteLineAsync(message).ConfigureAwait(false);
            _logger.Debug("Sent [{endPoint:l}]: {message}.", _endPoint, message);

            // Wait for reply with timeout
            using var cts = new CancellationTokenSource(TimeoutMs);
            // The 1000 ms limit applies only to the read, and a cancelled read becomes
            // TimeoutException. A stream closed by the peer gives null, which is returned as an
            // empty string.
            var response = await _reader.ReadLineAsync(cts.Token).ConfigureAwait(false);
            _logger.Debug("Response [{endPoint:l}]: {response}.", _endPoint, response);

            // Return response.
            return response ?? string.Empty;
        }
        catch (OperationCanceledException ex)
        {
            throw new TimeoutException($"Timeout waiting for response from {_endPoint} after sending \"{message}\".", ex);
        }
        catch (Exception ex)
        {
            throw new IOException($"Error while waiting for response from {_endPoint} after sending \"{message}\".", ex);
        }
    }
}
