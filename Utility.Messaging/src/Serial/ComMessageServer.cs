using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Prism.Events;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;
using Utils.Logger;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// Serves one serial client at a time with handlers run through MediatR, and restarts itself
    /// when a connection fails with a timeout.
    /// </summary>
    public sealed class ComMessageServer : IMessageServer<SerialPortOptions>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ComMessageServer));

        #region Construction

        private bool _isDisposed;

        private readonly IMessageSerializerFactory _messageSerializerFactory;

        private readonly IMediator _mediator;
        private readonly IEventAggregator _eventAggregator;

        public ILogger? RawMessagesLog { get; set; }
        
        public ConnectionType ConnectionType => ConnectionType.Serial;

        public ProtocolConfiguration Config => _messageSerializerFactory.Config;
        
        /// <summary>
        /// Non-null from Start until the server task ends; IsRunning reads only this field.
        /// </summary>
        private volatile ISerialPort? _comPort;
        private SerialPortOptions? _comOptions;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private volatile Task _mainServerTask = Task.CompletedTask;
        
        // Behind the factory, connections are shared (e.g., one MessageClient is silently created for both query
        //  and command). So internal is used to restrict who can create a client.
        internal ComMessageServer(IMessageSerializerFactory messageSerializerFactory, IMediator mediator, IEventAggregator eventAggregator)
        {
            _messageSerializerFactory = messageSerializerFactory ?? throw new ArgumentNullException(nameof(messageSerializerFactory));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(ComMessageServer));
            }
        }

        #endregion

        #region IMessageServer API

        public bool IsRunning => _comPort != null;

        public int WriteTimeoutMs { get; set; } = 2_000;

        public Exception? ErrorException { get; private set; }

        /// <summary>
        /// Accepts only SerialPortOptions; any other IServerOptions type throws ArgumentException.
        /// </summary>
        public void Start(IServerOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (options is not SerialPortOptions comOptions)
            {
                throw new ArgumentException($"Type of {nameof(options)} must be {nameof(SerialPortOptions)}, got {options.GetType().Name} type.", nameof(options));
            }

            Start(comOptions);
        }

        /// <summary>
        /// Throws while a previous run is active, because _comPort is only cleared in
        /// ProcessServerStopped.
        /// </summary>
        public void Start(SerialPortOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            CheckNotDisposed();

            if (_comPort != null)
            {
                throw new InvalidOperationException("COM Server already running.");
            }

            // A fresh token source per start, so a StopAsync on the old run does not cancel a
            // restart.
            _cts = new CancellationTokenSource();
            ErrorException = null;
            _comPort = options.CreateOpenedPort();
            _comPort.WriteTimeout = WriteTimeoutMs;

            if (_messageSerializerFactory.Config is TextProtocolConfiguration c)
            {
                // This is not enough if client and server have different delimiters.
                _comPort.NewLine = c.GetTextMessageDelimiterAsString();
            }

            _comOptions = options;
            // Start accepting connections on a separate task. This method can return immediately.
            _mainServerTask = Task.Run(() => StartAcceptingConnectionsAsync(options, _cts.Token), _cts.Token).ContinueWith(ProcessServerStopped);
        }

        private async Task StartAcceptingConnectionsAsync(SerialPortOptions options, CancellationToken ct)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Log.Info($"Listening: {options}");

            // Kept so ProcessServerStopped can call Start again with the same settings.
            _comOptions = options; // Save the last used options to be able to restart the server if needed.
            try
            {
                // Since serial comm is slow, we can do asynchronous blocking on one thread, without any issues.
                while (!ct.IsCancellationRequested)
                {
                    if (_comPort == null)
                    {
                        // This should be treated as a global unrecoverable error. (conn. shared)
                        throw new InvalidOperationException("_comPort == null; Because the logic of the program does not allow it.");
                    }

                    // Stream is assigned to IPC pipe class, and IPC pipe is responsible for stream disposal.
                    var stream = _comPort.CreateWTimeoutStream();
                    // Disposing the processor after each client lets the next pass start with a
                    // fresh stream on the same open port.
                    using (var processor = new ServerStreamProcessor(_messageSerializerFactory, stream, _mediator, _eventAggregator, _comPort, null, ct))
                    {
                        processor.RawMessagesLog = RawMessagesLog;
                        // Once we get one client we just serve it and don't wait for another.
                        await processor.RunToCompletionAsync().ConfigureAwait(false);
                    }

                    if (!ct.IsCancellationRequested)
                    {
                        Log.Info("Client disconnected. Reconnecting in 10s.");
                        // Blocks a pool thread for 10 s and does not wake on cancellation, so
                        // StopAsync can take up to that long to finish.
                        Thread.Sleep(10_000);
                    }
                    else
                    {
                        Log.Info("Client disconnected.");
                    }
                }

                Log.Debug("Cancellation requested, ended connection accepting loop.");
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                Log.Info("Listening canceled.");
            }
        }

        /// <summary>
        /// Runs as the continuation of the server loop: releases the port, reports a fault, and
        /// either restarts or raises ServerStopped.
        /// </summary>
        private void ProcessServerStopped(Task acceptingTask)
        {
            if (_comPort == null)
            {
                // This should be treated as a global unrecoverable error. (conn. shared)
                throw new InvalidOperationException("_comPort == null; Because the logic of the program does not allow it.");
            }
            _comPort.Dispose();
            // Cleared before Start is called again, otherwise the restart would throw "already
            // running".
            _comPort = null;

            Log.Info("Stopped.");
            var restart = false;
            if (acceptingTask.IsFaulted)
            {
                var exception = acceptingTask.Exception?.InnerException;
                // Only TimeoutException leads to a restart; any other fault or a normal stop ends
                // the server.
                restart = exception is TimeoutException; // COM stream exceptions replaced by timeout somewhere in pipe code.
                ErrorException = exception;
                ErrorOccurred?.Invoke(this, EventArgs.Empty);
            }

            if (_comOptions == null)
            {
                // This should be treated as a global unrecoverable error. (conn. shared)
                throw new InvalidOperationException("_comOptions == null; Because the logic of the program does not allow it.");
            }
            if (restart)
            {
                Log.Warn("Restarting server because previous connection timed-out.");
                try
                {
                    // Start replaces _mainServerTask, so a StopAsync issued earlier is still
                    // waiting on the task that already finished.
                    Start(_comOptions);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to restart the server.");
                    // But ErrorException should still stay with the previous exception.
                    // Maybe add InnerException somehow, and still keep the detailed stack trace of the original exception?
                    ErrorException = ex;
                    ErrorOccurred?.Invoke(this, EventArgs.Empty);
                    // ServerStopped is raised only when no restart follows, so listeners see one
                    // stop per final shutdown.
                    ServerStopped?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                ServerStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        // It is safe to call repeatedly even after the server has stopped.
        public Task StopAsync()
        {
            CheckNotDisposed();
            // The task returned completes only after ProcessServerStopped has run.
            _cts.Cancel();
            // The blocking read ignores the token; disposing the port ends it.
            _comPort?.Dispose();

            return _mainServerTask;
        }
        
        // For faulted tasks, ErrorException is the first inner exception (really underlying first cause of failure).
        public event EventHandler? ServerStopped;

        // Event used just to indicate the error state.
        public event EventHandler? ErrorOccurred;

        public event EventHandler<ConnectionEventArgs>? ClientAccepted;

        public event EventHandler<ConnectionEventArgs>? ClientDisconnected;

        /// <summary>
        /// Cancels the loop without waiting; the port is released later by ProcessServerStopped.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _cts.Cancel();

            _isDisposed = true;
        }

        #endregion
    }
}
