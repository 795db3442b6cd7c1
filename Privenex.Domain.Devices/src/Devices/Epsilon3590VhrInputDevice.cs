/*
 * Reads one value from a serial instrument by polling. Each ReadChannels call sends a read request
 * through the client's stream processor and stores the reply in the single channel "V". StartAsync
 * connects a client and caches its processor; StopAsync resets the channel and disposes of the
 * client. A failed read clears the channel, and an error is logged only once until a read succeeds
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Resources;
using MediatR;
using MoreLinq;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.Epsilon3590Vhr;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Domain.Devices.Devices
{
    public class Epsilon3590VhrInputDevice : IInputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(Epsilon3590VhrInputDevice));
        
        /// <summary>
        /// Created once and exposed even while stopped; only its value changes between runs.
        /// </summary>
        private readonly IReadOnlyList<InputChannel> _channels = new[]
        {
            new InputChannel("V", Strings.Value, string.Empty)
        };
        
        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        private IMessageClient? _client;
        private IClientStreamProcessor? _clientStreamProcessor;
        private bool _isVerboseLogging;
        /// <summary>
        /// Set after a failed read and cleared after a successful one, so a lasting fault logs a
        /// single error instead of one per poll.
        /// </summary>
        private bool _readErrorEncountered;

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;

            if (_client != null)
            {
                _client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
            }
        }

        public string Name => "Epsilon3590VHR";

        public IReadOnlyCollection<IInputChannel> Channels => _channels;

        public bool IsAnalog => false;

        /// <summary>
        /// False both before connecting and after the client has been released.
        /// </summary>
        public bool IsRunning => _client?.IsConnected == true;

        public async Task StartAsync(IInputConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (!(configuration is Epsilon3590VhrInputConfiguration inputConfiguration))
            {
                throw new ArgumentException($"{nameof(Epsilon3590VhrInputConfiguration)} expected");
            }
            
            if (IsRunning)
            {
                throw new InvalidOperationException("Epsilon 3590VHR input is already running.");
            }

            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.Epsilon3590Vhr);
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, factory);
            await client.ConnectAsync(inputConfiguration.ConnectionOptions, default).ConfigureAwait(false);
            // Assigned only after ConnectAsync completes, so a failed connection leaves the device
            // stopped.
            _client = client;
            
            // Cached so that ReadChannels does not look up the processor on every poll.
            _clientStreamProcessor = _client.GetProcessor();
            
            SetVerboseLogging(_isVerboseLogging);
        }

        public Task StopAsync()
        {
            if (!IsRunning || _client == null)
            {
                throw new InvalidOperationException("Epsilon 3590VHR input is not running.");
            }
            
            // Clears the channel so that a stale reading is not shown after stopping.
            _channels.ForEach(ch => ch.ResetValue());
            
            _client.Dispose();
            _client = null;
            
            return Task.CompletedTask;
        }

        public void ReadChannels()
        {
            if (!IsRunning || _clientStreamProcessor == null)
            {
                throw new InvalidOperationException("Epsilon 3590VHR input is not running.");
            }
            
            var channel = _channels.Single();

            try
            {
                // .Result blocks until the reply arrives, and a failure surfaces as an
                // AggregateException that the catch below handles.
                var value = _clientStreamProcessor.Send(new Epsilon3590VhrReadValue()).Result;
                channel.LastValue = value.Value;
                _readErrorEncountered = false;
            }
            catch (Exception e)
            {
                if (!_readErrorEncountered)
                {
                    Log.Error($"Epsilon 3590VHR value readout failed!", e);
                }

                // A failed read resets the value instead of keeping the previous one.
                channel.ResetValue();
                _readErrorEncountered = true;
            }
        }
        
        public void Dispose()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("Epsilon 3590VHR input must be stopped before disposing.");
            }

            // Usually already null after StopAsync; this releases a client that lost its
            // connection without being stopped.
            _client?.Dispose();
            _client = null;
        }
    }
}
