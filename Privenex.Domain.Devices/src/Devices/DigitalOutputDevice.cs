/*
 * Sends the latest values of a configurable set of output channels as generic text messages
 * through a message server on a serial port or TCP. StartAsync builds the channels from the
 * configuration, sets up the text serializer, starts the server and records the port name.
 * StopAsync clears the channels and releases the server, which is the state Dispose requires.
 * Flush gathers each channel's LastValue up to the last enabled channel and publishes them as one
 * real-time notification. Server errors are logged and forwarded through NotificationOccurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Resources;
using Privenex.Infrastructure;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Domain.Devices.Devices
{
    public class DigitalOutputDevice : ISerialDetectableOutputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DigitalOutputDevice));

        private readonly IMediator _mediator;

        /// <summary>
        /// Null while the device is stopped: StartAsync creates it, and StopAsync disposes it and
        /// resets it to null. Dispose therefore uses a non-null value as a sign that the device was
        /// never stopped.
        /// </summary>
        private IMessageServer? _server;
        
        /// <summary>
        /// Set only when the connection options are serial and stays null for TCP, so GetDeviceInfo
        /// refuses in that case.
        /// </summary>
        private string? _portName;
        
        /// <summary>
        /// Kept separately so that a setting made while stopped is applied to the next server
        /// created in StartAsync.
        /// </summary>
        private bool _isVerboseLogging;

        private IOutputChannel[] _outputChannels = Array.Empty<IOutputChannel>();
        
        public DigitalOutputDevice(IMediator mediator)
        {
            _mediator = mediator;
        }

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;

            if (_server != null)
            {
                // Passing the class logger turns raw message logging on; null turns it off.
                _server.RawMessagesLog = isVerbose ? Log : null;
            }
        }

        public string Name => "Digital Output";

        public string Description => Strings.GenericOutput;

        /// <summary>
        /// Reports no channels unless the server is running.
        /// </summary>
        public IReadOnlyCollection<IOutputChannel> Channels => IsRunning ? _outputChannels : Array.Empty<IncrementalOutputChannel>();

        public bool IsRunning => _server != null && _server.IsRunning;

        /// <summary>
        /// True only for the serial server type; a running TCP server gives false.
        /// </summary>
        public bool IsConnectedViaComPort => IsRunning && _server is ComMessageServer;

        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        public Task StartAsync(IOutputConfiguration configuration)
        {
            if (!(configuration is DigitalOutputConfiguration digitalConfig))
            {
                throw new ArgumentException($"{nameof(DigitalOutputConfiguration)} expected.");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("Digital output is already running.");
            }

            // A server that exists but no longer reports running still blocks a restart.
            if (_server != null)
            {
                throw new InvalidOperationException("Server should be null.");
            }

            // Channels are created before the server starts and are named by index: a ValueCount
            // of 3 gives channels "0", "1" and "2".
            RecreateChannels(GetChannelCreationFactory(digitalConfig), digitalConfig.ValueCount);
            
            IMessageSerializerFactory factory = new DefaultMessageSerializerFactory(MessageSerializerType.Generic);
            // The cast relies on the Generic serializer type exposing a GenericTextConfiguration.
            // The assignments below copy the text format settings onto it before the server is
            // created with this factory.
            var cfg = (GenericTextConfiguration)factory.Config;
            cfg.DecimalPoint = digitalConfig.DecimalPoint;
            cfg.UndefinedValue = digitalConfig.UndefinedValue;
            cfg.ValueDelimiter = digitalConfig.ValueDelimiter;
            cfg.OutputNumberLength = digitalConfig.NumberLength;
            cfg.IgnoreWhiteSpaceMessages = digitalConfig.IgnoreWhiteSpaceMessages;
            cfg.MessagePrefix = digitalConfig.MessagePrefix;

            // Serial options select a serial server; any other options type is treated as TCP.
            IMessageServer server = ConnectionFactory.CreateServer(
                digitalConfig.ConnectionOptions is SerialPortOptions ? ConnectionType.Serial : ConnectionType.Tcp,
                factory,
                _mediator,
                EventNotifier.EventAggregator);
            
            // The handler is attached before Start, so errors raised while starting can be
            // reported too.
            server.ErrorOccurred += ServerOnErrorOccurred;

            server.Start(digitalConfig.ConnectionOptions);

            // Assigned only after Start returns, so if Start throws, the field stays null and
            // IsRunning stays false.
            _server = server;

            // Reapplies the stored verbose flag now that a server exists.
            SetVerboseLogging(_isVerboseLogging);

            _portName = digitalConfig.ConnectionOptions is SerialPortOptions serialOptions
                ? serialOptions.PortName
                : null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The returned closure captures the configuration, so every channel it creates gets the
        /// same IncrementSize.
        /// </summary>
        private static Func<string, IOutputChannel> GetChannelCreationFactory(DigitalOutputConfiguration digitalConfig)
        {
            if (digitalConfig.IsIncrementalEnabled)
            {
                return name => new IncrementalOutputChannel(name, digitalConfig.IncrementSize);
            }
            else
            {
                return name => new OutputChannel(name);
            }
        }
        
        private void RecreateChannels(Func<string, IOutputChannel> channelFactory, int channelCount)
        {
            _outputChannels = new IOutputChannel[channelCount];
            for (int i = 0; i < _outputChannels.Length; i++)
            {
                _outputChannels[i] = channelFactory(i.ToString());
            }
        }

        public async Task StopAsync()
        {
            if (!IsRunning || _server == null)
            {
                throw new InvalidOperationException("Digital output is already stopped.");
            }

            // Clearing the channels means the next StartAsync always rebuilds them from its own
            // configuration.
            _outputChannels = Array.Empty<IOutputChannel>();

            // Detached before stopping, so errors the server raises from here on no longer reach
            // this device's listeners.
            _server.ErrorOccurred -= ServerOnErrorOccurred;

            await _server.StopAsync().ConfigureAwait(false);
            
            _server.Dispose();
            _server = null;
            _portName = null;
        }

        public SerialDeviceInfo GetDeviceInfo()
        {
            if (!IsConnectedViaComPort)
            {
                throw new InvalidOperationException("Digital output must be running and connected via a COM port.");
            }

            if (_portName == null)
            {
                throw new InvalidOperationException("Logic error - port name is not set.");
            }

            // The port name is used for both arguments of the device info.
            return new ComPortDeviceInfo(_portName, _portName);
        }

        public void Flush()
        {
            if (!IsRunning)
            {
                return;
            }

            // Trailing disabled channels are dropped, but disabled channels before the last
            // enabled one are kept so positions stay aligned. With Enabled flags [true, false,
            // true, false], index 2 is the last one and values 0 to 2 are sent. If no channel is
            // enabled, the index is -1 and Take(0) publishes an empty list.
            var lastEnabledIndex = GetLastEnabledChannelIndex(_outputChannels);
            
            var values = _outputChannels
                .Take(lastEnabledIndex + 1)
                .Select(o => o.LastValue);
            
            var realtimeValues = new GenericRealTimeValuesNotification();
            realtimeValues.Values.AddRange(values);
            
            // The values go out through the shared event notifier; _server is not called directly
            // here.
            EventNotifier.Publish(realtimeValues);
        }

        internal static int GetLastEnabledChannelIndex(IReadOnlyCollection<IOutputChannel> outputChannels)
        {
            // Scans from the end, so the first match is the highest enabled index; null entries
            // count as disabled.
            for (int channelIndex = outputChannels.Count - 1; channelIndex >= 0; channelIndex--)
            {
                var channel = outputChannels.ElementAt(channelIndex);
                if (channel != null && channel.Enabled)
                {
                    return channelIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reports only when the server holds an ErrorException; an event without one is ignored.
        /// </summary>
        private void ServerOnErrorOccurred(object? sender, EventArgs e)
        {
            if (_server?.ErrorException != null)
            {
                Log.Error("Error occurred on Digital output.", _server.ErrorException);
                NotificationOccurred?.Invoke(
                    this,
                    new DeviceNotificationEventArgs(_server.ErrorException.Message, NotificationType.Error));
            }
        }

        public void Dispose()
        {
            // Releases nothing itself and only enforces that StopAsync has already disposed of the
            // server.
            if (IsRunning || _server != null)
            {
                throw new InvalidOperationException("Digital output must be stopped before disposing.");
            }
        }
    }
}
