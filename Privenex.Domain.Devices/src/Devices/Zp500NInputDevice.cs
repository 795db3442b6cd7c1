/*
 * Receives force readings pushed by a ZP-500N gauge over a serial connection and keeps the latest
 * one in its single channel. StartAsync sets the serializer's numeric format, connects, hooks the
 * disconnect and error events, and subscribes OnReceivedValues to real-time value notifications
 * from the client's processor. When the device closes the connection, the input stops itself and
 * raises a warning notification, while client errors are raised as error notifications. Stop
 * resets the channel and releases the client, and it must have run before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Infrastructure;
using MoreLinq;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Protocols.ZP500N;
using Utility.Messaging.Utilities;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Force gauge input whose readings are pushed by the device over a serial port, so ReadChannels has
    /// nothing to do.
    /// </summary>
    public class Zp500NInputDevice : IInputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(Zp500NInputDevice));

        private readonly IReadOnlyList<InputChannel> _channels;

        private IMessageClient _client;
        private bool _isVerboseLogging;

        public Zp500NInputDevice()
        {
            _channels = new[]
            {
                new InputChannel("F", Application.Requests.Resources.Strings.Force),
            };
        }

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;
            if (_client != null)
            {
                _client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
            }
        }

        public string Name => "ZP-500N";

        public IReadOnlyCollection<IInputChannel> Channels => _channels;
        public bool IsAnalog => false;

        public bool IsRunning => _client != null && _client.IsConnected;

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public async Task StartAsync(IInputConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (!(configuration is Zp500NInputConfiguration cfg))
            {
                throw new ArgumentException($"{nameof(Zp500NInputConfiguration)} expected");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("ZP-500N input is already running.");
            }

            var serFactory = new DefaultMessageSerializerFactory(MessageSerializerType.Zp500N);
            ((Zp500NConfiguration) serFactory.Config).NumericFormat = cfg.NumericFormat;
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, serFactory, 2000, 2200);
            // Handlers are attached before connecting, so events raised during the connection
            // attempt are handled too.
            client.ServerDisconnected += ClientOnServerDisconnected;
            client.ErrorOccurred += ClientOnErrorOccurred;
            await client.ConnectAsync(cfg.ConnectionOptions).ConfigureAwait(false);

            // From here on, incoming values reach OnReceivedValues on their own, independently of
            // ReadChannels.
            client.GetProcessor().SubscribeMessageType<GenericRealTimeValuesNotification>(OnReceivedValues);

            // _client is assigned only after ConnectAsync succeeds, so a failed connect leaves the
            // device stopped.
            _client = client;

            SetVerboseLogging(_isVerboseLogging);
        }

        public Task StopAsync()
        {
            Stop();
            return Task.CompletedTask;
        }

        private void Stop()
        {
            if (_client == null)
            {
                // Also throws after the device closed the connection, because
                // ClientOnServerDisconnected has already run Stop.
                throw new InvalidOperationException("Digital input is not running.");
            }

            _channels.ForEach(ch => ch.ResetValue());
            // Handlers are detached before Dispose so no later disconnect or error event from this
            // client reaches Stop again.
            _client.ServerDisconnected -= ClientOnServerDisconnected;
            _client.ErrorOccurred -= ClientOnErrorOccurred;
            _client.Dispose();
            _client = null;
            EventNotifier.EventAggregator.UnsubscribeMessageType<GenericRealTimeValuesNotification>(OnReceivedValues);
        }

        /// <summary>
        /// Empty because values arrive through OnReceivedValues.
        /// </summary>
        public void ReadChannels()
        {
        }

        private void OnReceivedValues(GenericRealTimeValuesNotification notification)
        {
            var ch = _channels.Single();
            // Only the first value is used, and an empty Values sequence makes First throw.
            var firstValue = notification.Values.First();
            // A null first value clears the channel instead of keeping the previous reading.
            if (firstValue != null)
            {
                ch.LastValue = firstValue;
            }
            else
            {
                ch.ResetValue();
            }
        }

        private void ClientOnServerDisconnected(object sender, EventArgs e)
        {
            Log.Warn("Server closed the connection.");
            // Stop releases the client even though it already reports itself as disconnected.
            Stop();
            NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs("Input device closed the connection.", NotificationType.Warning));
        }

        private void ClientOnErrorOccurred(object sender, EventArgs e)
        {
            // Reads the exception from the current client; if the client is gone or holds no
            // exception, nothing is logged or raised.
            if (_client?.ErrorException != null)
            {
                Log.Error("Error occurred on ZP-500N input.", _client.ErrorException);
                NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(_client.ErrorException.Message, NotificationType.Error));
            }
        }

        public void Dispose()
        {
            // Refuses while a client is held, even a disconnected one.
            if (IsRunning || _client != null)
            {
                throw new InvalidOperationException("ZP-500N input must be stopped before disposing.");
            }
        }
    }
}
