/*
 * Opens a serial port described by SerialPortOptions and wraps it in a ClientStreamProcessor that
 * keeps running in the background; callers reach it through GetProcessor. ConnectAsync must run
 * once before GetProcessor. It creates and opens the port, applies the write timeout and an
 * optional text newline, builds the timeout stream and starts the processor. Processor errors are
 * re-raised through this client's ErrorOccurred. Dispose cancels the shared token before disposing
 * the processor and then the port.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// COM port based message client for both synchronous and asynchronous communication.
    /// </summary>
    /// <remarks>
    /// COM port is always open even if there is no corresponding connection, we use <see cref="IClientStreamProcessor.ConnectionCloseEvent"/> for that.
    /// </remarks>
    public sealed class ComMessageClient : IMessageClient<SerialPortOptions>
    {
        #region Construction

        /// <summary>
        /// Set only by Dispose. Once it is true, GetProcessor and ConnectAsync throw and
        /// IsConnected reports false.
        /// </summary>
        private bool _isDisposed;

        private readonly IMessageSerializerFactory _messageSerializerFactory;

        /// <summary>
        /// Stays null until ConnectAsync runs. Once it is non-null, any later ConnectAsync throws,
        /// so a client connects at most once.
        /// </summary>
        private ISerialPort?_comPort;
        private readonly CancellationTokenSource _processorCts = new CancellationTokenSource();
        private ClientStreamProcessor? _processor;

        public ConnectionType ConnectionType => ConnectionType.Serial;

        public ProtocolConfiguration Config => _messageSerializerFactory.Config;

        public bool IsConnected => !_isDisposed && (_comPort?.IsOpen ?? false);

        /// <summary>
        /// Read only inside ConnectAsync, so it must be set before connecting; changes made
        /// afterwards do not reach the open port.
        /// </summary>
        public int WriteTimeoutMs { get; set; } = 2_000;

        /// <summary>
        /// Copied into the processor at connect time, so it follows the same rule as
        /// WriteTimeoutMs.
        /// </summary>
        public int MaxReceiveTimeMs { get; set; } = 2_200;

        /// <summary>
        /// Null before connecting, because no processor exists yet.
        /// </summary>
        public Exception? ErrorException => _processor?.ErrorException;
        
        // Behind the factory, connections are shared (e.g., one MessageClient is silently created for both query
        //  and command). So internal is used to restrict who can create a client.
        internal ComMessageClient(IMessageSerializerFactory messageSerializerFactory)
        {
            _messageSerializerFactory = messageSerializerFactory ?? throw new ArgumentNullException(nameof(messageSerializerFactory));
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(ComMessageClient));
            }
        }

        #endregion

        #region IMessageClient API

        public IClientStreamProcessor GetProcessor()
        {
            CheckNotDisposed();
            // Before a successful ConnectAsync there is nothing to return, so callers must connect
            // first.
            if (_processor == null)
            {
                throw new InvalidOperationException("COM Client is not connected.");
            }

            return _processor;
        }

        public Task ConnectAsync(IClientOptions options, CancellationToken ct)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Only SerialPortOptions are accepted; any other IClientOptions type raises
            // ArgumentException naming the actual type.
            if (options is not SerialPortOptions comOptions)
            {
                throw new ArgumentException($"Type of {nameof(options)} must be {nameof(SerialPortOptions)}, got {options.GetType().Name} type.", nameof(options));
            }

            return ConnectAsync(comOptions, ct);
        }

        public Task ConnectAsync(SerialPortOptions options, CancellationToken ct = default)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            CheckNotDisposed();
            ct.ThrowIfCancellationRequested();

            if (_comPort != null)
            {
                throw new InvalidOperationException("COM client already connected.");
            }

            _comPort = options.CreateOpenedPort();
            _comPort.WriteTimeout = WriteTimeoutMs;

            // The newline is set only for text protocols with a non-empty delimiter; otherwise the
            // port keeps its default NewLine.
            if (_messageSerializerFactory.Config is TextProtocolConfiguration c && c.GetTextMessageDelimiterAsString().Length > 0)
            {
                // This is not enough if client and server have different delimiters.
                _comPort.NewLine = c.GetTextMessageDelimiterAsString();
            }

            var stream = _comPort.CreateWTimeoutStream();
            _processor = new ClientStreamProcessor(_messageSerializerFactory, stream, _comPort, null, _processorCts.Token)
            {
                MaxReceiveTimeMs = MaxReceiveTimeMs
            };
            // Forwards processor errors with the processor as sender, so callers subscribe once on
            // the client.
            _processor.ErrorOccurred += (s, e) => ErrorOccurred?.Invoke(s, e);
            // Not awaited: the processor keeps running after ConnectAsync returns and is stopped
            // through _processorCts in Dispose.
            _processor.RunToCompletionAsync();
            
            // All work above runs synchronously, so the returned task is already complete and any
            // failure surfaces as an exception thrown by the call itself.
            return Task.FromResult(true);
        }

        public event EventHandler? ErrorOccurred;

        public event EventHandler? ServerDisconnected;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Cancelling first tells the running processor to stop before its processor object and
            // port are disposed.
            _processorCts.Cancel();
            
            _processor?.Dispose();
            _comPort?.Dispose();

            _isDisposed = true;
        }
        #endregion
    }
}
