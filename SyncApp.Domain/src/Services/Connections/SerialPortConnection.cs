/*
 * Drives a line-based serial device at 115200 baud with ASCII text and CRLF line ends, mixing
 * request/response queries with unsolicited messages. OpenAsync configures and opens the port,
 * then StartReading launches a background loop that reads each line and hands it to
 * HandleReceivedData. QueryAsync writes a command and parks a TaskCompletionSource, which the read
 * loop completes when a line starts with the expected prefix; every other line is raised through
 * DataReceived. CloseAsync must run before the instance can be opened again, since it clears the
 * port and the read task.
 */
using System.Text;
using Serilog;

namespace SyncApp.Domain.Services.Connections;

public class SerialPortConnection
{
    private readonly ILogger _logger;

    private const string MessageDelimiter = "\r\n";
    private const int TimeoutMs = 500;

    private System.IO.Ports.SerialPort? _serialPort;

    private Task? _readTask;
    private CancellationTokenSource? _readCts;

    /// <summary>
    /// Shared between QueryAsync and the read loop, it holds the result of the single tracked
    /// query.
    /// </summary>
    private TaskCompletionSource<string> _queryTcs;
    private string _responsePrefix;
    private bool _queryInProgress;

    private string? _portName;

    public SerialPortConnection(ILogger logger)
    {
        _logger = logger;
        _queryTcs = new TaskCompletionSource<string>();
        _responsePrefix = string.Empty;
    }

    public event EventHandler<string>? DataReceived;

    public bool IsOpen => _serialPort?.IsOpen ?? false;

    public string PortName => _portName ?? string.Empty;

    public async Task OpenAsync(string portName)
    {
        if (_serialPort != null)
            throw new InvalidOperationException("Serial port is already open.");

        _portName = portName;

        try
        {
            _serialPort = new System.IO.Ports.SerialPort
            {
                PortName = portName,
                BaudRate = 115200,
                Handshake = System.IO.Ports.Handshake.RequestToSend,
                Encoding = Encoding.ASCII,
                NewLine = MessageDelimiter,
                WriteTimeout = TimeoutMs,
            };

            // Open runs on the thread pool so the caller is not blocked by the synchronous call.
            await Task.Run(() => _serialPort.Open()).ConfigureAwait(false);

            // Raised after opening: a pseudo-terminal has no modem lines, so DTR fails there while
            // the port itself works.
            try { _serialPort.DtrEnable = true; }
            catch (IOException ex) { _logger.Warning(ex, "DTR not available on {portName}.", portName); }

            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();

            await StartReading(_serialPort).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Resetting through CloseAsync clears _serialPort, so a later OpenAsync is not
            // rejected as already open.
            await CloseAsync().ConfigureAwait(false);
            throw new InvalidOperationException($"Failed to open serial port \"{portName}\".", ex);
        }
    }

    public async Task CloseAsync()
    {
        try
        {
            // Cancel reading and close port
            if (_readCts != null)
            {
                // The token is cancelled before the port is closed. When Close makes the blocked
                // ReadLine throw, the read loop's wait then returns at once and the loop exits
                // instead of retrying.
                await _readCts.CancelAsync().ConfigureAwait(false);
            }

            if (_serialPort?.IsOpen ?? false)
            {
                _serialPort.Close();
            }
            _serialPort?.Dispose();

            if (_readTask != null)
            {
                await _readTask.ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Failed to close serial port {portName}.", _portName);
        }
        finally
        {
            // Fields are cleared even if closing failed, leaving the instance ready for OpenAsync.
            _readCts = null;
            _serialPort = null;
            _readTask = null;
            _portName = null;
        }
    }

    private async Task StartReading(System.IO.Ports.SerialPort serialPort)
    {
        _readCts = new CancellationTokenSource();

        _readTask = Task.Run(() =>
        {
            while (!_readCts.Token.IsCancellationRequested)
            {
                try
                {
                    var line = serialPort.ReadLine();
                    HandleReceivedData(line);
                }
                catch (OperationCanceledException)
                {
                    // Ignore cancellation exceptions.
                    return;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error while reading from serial port {portName}.", _portName);
                    // Waiting on the token's handle limits retries to one per 500 ms while still
                    // waking at once on cancellation.
                    _readCts.Token.WaitHandle.WaitOne(TimeoutMs);
                }
            }
        }, _readCts.Token);

        // Delay a bit before continuing.
        await Task.Delay(TimeoutMs / 5).ConfigureAwait(false);
    }

    /// <summary>
    /// Only one query is tracked at a time, and starting a new one cancels the previous waiter. The
    /// 500 ms timeout starts before the write, so it covers both sending and waiting.
    /// </summary>
    public async Task<string> QueryAsync(string message, string responsePrefix)
    {
        // Make sure serial port is opened.
        if (_serialPort?.IsOpen != true)
        {
            throw new InvalidOperationException($"Serial port \"{_portName}\" is not open.");
        }

        // Configure the query timeout.
        var cts = new CancellationTokenSource(TimeoutMs);

        try
        {
            // Cancel any pending query task (in case query timeout was already reached).
            _queryTcs.TrySetCanceled();

            // Create query context.
            _queryTcs = new TaskCompletionSource<string>();
            // Set before the write so that a fast reply cannot arrive before the read loop knows
            // which prefix to match.
            _responsePrefix = responsePrefix;
            _queryInProgress = true;

            // Send query
            await Task.Run(() => _serialPort.WriteLine(message), cts.Token).ConfigureAwait(false);
            _logger.Debug("Sent [{portName:l}]: {message}.", _portName, message);

            // Await response and reset query state.
            await using var ctsRegistration = cts.Token.Register(() => _queryTcs.TrySetCanceled());
            // On timeout the registration cancels the awaited task, which surfaces as
            // TaskCanceledException and is rethrown as InvalidOperationException; other failures
            // become IOException.
            return await _queryTcs.Task.ConfigureAwait(false);
        }
        catch (TaskCanceledException ex)
        {
            throw new InvalidOperationException($"Query \"{message}\" was canceled due to a new query or " +
                                                $"a timeout on serial port \"{_portName}\".", ex);
        }
        catch (Exception ex)
        {
            throw new IOException($"Error during query on serial port \"{_portName}\".", ex);
        }
        finally
        {
            _queryInProgress = false;
        }
    }

    private void HandleReceivedData(string line)
    {
        // Ignore empty lines.
        if (string.IsNullOrEmpty(line))
        {
            _logger.Debug("Empty line received [{portName:l}]. Skipping.", _portName);
            return;
        }

        // If response matches any waiting query.
        if (_queryInProgress && !_queryTcs.Task.IsCompleted && line.StartsWith(_responsePrefix))
        {
            // A line goes to the pending query only while one is in flight and not yet completed,
            // and only if the line begins with its prefix. For example, prefix "TEMP" takes "TEMP
            // 21.5", but a second matching line falls through to DataReceived.
            _logger.Debug("Response [{portName:l}]: {line}.", _portName, line);
            _queryTcs.TrySetResult(line);
            return;
        }

        // Otherwise treat as a push event.
        _logger.Debug("Received [{portName:l}]: {line}.", _portName, line);
        // DataReceived is raised on the read loop's thread, so a handler that blocks delays the
        // reading of further lines.
        DataReceived?.Invoke(this, line);
    }
}
