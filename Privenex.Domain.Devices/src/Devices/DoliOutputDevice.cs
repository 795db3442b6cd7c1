/*
 * Sends four channel values, A to D, over a serial port using a binary protocol. The message
 * server and its serializer configuration are created once in the constructor and reused across
 * every StartAsync and StopAsync. Each start copies the four multipliers onto that configuration
 * before opening the COM port. Flush packs the channels' last values into one real-time
 * notification and publishes it. Dispose detaches the error handler and releases the server, and
 * is allowed only once the device is stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Resources;
using Privenex.Infrastructure;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.DoliBinary;
using Utility.Messaging.Serializers;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Domain.Devices.Devices
{
    public class DoliOutputDevice : ISerialDetectableOutputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DoliOutputDevice));

        private readonly IMessageServer _server;
        /// <summary>
        /// Taken from the factory's Config before the server is created; StartAsync sets its
        /// multipliers on each start.
        /// </summary>
        private readonly DoliBinaryConfiguration _configuration;
        private readonly IReadOnlyCollection<IOutputChannel> _channels;
        
        /// <summary>
        /// The four channels are kept as fields so Flush can map each one to its own value slot;
        /// _channels lists the same instances in A to D order.
        /// </summary>
        private readonly OutputChannel _channelA = new OutputChannel("A");
        private readonly OutputChannel _channelB = new OutputChannel("B");
        private readonly OutputChannel _channelC = new OutputChannel("C");
        private readonly OutputChannel _channelD = new OutputChannel("D");
        
        private string? _portName;
        private bool _isVerboseLogging;

        public DoliOutputDevice(IMediator mediator)
        {
            _channels = new List<OutputChannel> { _channelA, _channelB, _channelC, _channelD };

            IMessageSerializerFactory factory = new DefaultMessageSerializerFactory(MessageSerializerType.DoliBinary);
            _configuration = (DoliBinaryConfiguration) factory.Config;

            _server = ConnectionFactory.CreateServer(ConnectionType.Serial, factory, mediator, EventNotifier.EventAggregator);
            _server.ErrorOccurred += ServerOnErrorOccurred;
            
            // At construction the flag is still false, so this turns raw message logging off.
            SetVerboseLogging(_isVerboseLogging);
        }

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;
            _server.RawMessagesLog = isVerbose ? Log : null;
        }

        public string Name => "DOLI";

        public string Description => Strings.BinaryProtocol;

        /// <summary>
        /// Returns a fresh empty list while stopped.
        /// </summary>
        public IReadOnlyCollection<IOutputChannel> Channels => IsRunning ? _channels : new List<OutputChannel>();

        public bool IsRunning => _server.IsRunning;

        /// <summary>
        /// Always true, because the server is created with the serial connection type.
        /// </summary>
        public bool IsConnectedViaComPort => true;

        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        public Task StartAsync(IOutputConfiguration configuration)
        {
            if (!(configuration is DoliConfiguration doliConfiguration))
            {
                throw new ArgumentException($"{nameof(DoliConfiguration)} expected.");
            }
            
            if (IsRunning)
            {
                throw new InvalidOperationException("DOLI output is already running.");
            }

            // The Value0 to Value3 multipliers map onto channels A to D in order.
            _configuration.MultiplierA = doliConfiguration.Value0Multiplier;
            _configuration.MultiplierB = doliConfiguration.Value1Multiplier;
            _configuration.MultiplierC = doliConfiguration.Value2Multiplier;
            _configuration.MultiplierD = doliConfiguration.Value3Multiplier;
            
            // Start runs before the port name is recorded, so a failed start leaves _portName as
            // it was.
            _server.Start(doliConfiguration.ComPort);
            _portName = doliConfiguration.ComPort.PortName;
            
            // Starting is synchronous; the completed task only satisfies the async signature.
            return Task.FromResult(0);
        }

        public async Task StopAsync()
        {
            if (!IsRunning)
            {
                throw new InvalidOperationException("DOLI output is already stopped.");
            }

            // Channel values survive a stop; only the port name is cleared.
            _portName = null;

            await _server.StopAsync().ConfigureAwait(false);
        }

        public SerialDeviceInfo GetDeviceInfo()
        {
            // No COM port check is needed, since this device is always serial.
            if (!IsRunning)
            {
                throw new InvalidOperationException("DOLI output must be running first!");
            }

            if (_portName == null)
            {
                throw new InvalidOperationException("Logic error - port name is not set.");
            }

            return new ComPortDeviceInfo(_portName, _portName);
        }

        public void Flush()
        {
            if (!IsRunning)
            {
                return;
            }

            // All four values are sent regardless of each channel's Enabled flag.
            var realtimeValues = new DoliBinaryRealTimeValuesNotification
            {
                ValueA = _channelA.LastValue,
                ValueB = _channelB.LastValue,
                ValueC = _channelC.LastValue,
                ValueD = _channelD.LastValue
            };
            
            EventNotifier.Publish(realtimeValues);
        }

        private void ServerOnErrorOccurred(object? sender, EventArgs e)
        {
            // Error events that carry no exception are ignored.
            if (_server.ErrorException != null)
            {
                Log.Error("Error occurred on DOLI output.", _server.ErrorException);
                NotificationOccurred?.Invoke(
                    this,
                    new DeviceNotificationEventArgs(_server.ErrorException.Message, NotificationType.Error));
            }
        }

        public void Dispose()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("DOLI output must be stopped before disposing.");
            }

            // The server belongs to this instance for its whole lifetime, so it is released only
            // here and not in StopAsync.
            _server.ErrorOccurred -= ServerOnErrorOccurred;
            _server.Dispose();
        }
    }
}
