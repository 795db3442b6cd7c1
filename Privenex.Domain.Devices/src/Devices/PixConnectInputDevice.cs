/*
 * Talks to PIX Connect through a serial message client, sending typed request messages through the
 * client's stream processor. StartAsync opens the connection, and ReadChannels then polls the
 * single temperature channel synchronously. SetEmbedded and SetWindowPosition send window
 * requests, and all of these calls need a connected client. The embedded state is remembered so
 * StopAsync can ask the program to un-embed before the client is disposed, and StopAsync must run
 * before Dispose even after the connection was lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using MediatR;
using MoreLinq;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.PixConnect;
using Utility.Messaging.Serializers;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Reads the main temperature from the PIX Connect program over a serial port by request and response,
    /// and can embed its window.
    /// </summary>
    public class PixConnectInputDevice : IPixConnectDeviceInternal
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PixConnectInputDevice));

        /// <summary>
        /// A single temperature channel in degrees Celsius; ReadChannels relies on there being
        /// exactly one.
        /// </summary>
        private readonly IReadOnlyList<InputChannel> _channels = new[]
        {
            new InputChannel("T", Application.Requests.Resources.Strings.Temperature, "°C"),
        };

        private IMessageClient _client;
        private IClientStreamProcessor _clientStreamProcessor;
        private bool _isEmbedded;
        private bool _isVerboseLogging;
        /// <summary>
        /// Set after a failed read and cleared by the next successful one, so a run of failures is
        /// logged only once.
        /// </summary>
        private bool _readErrorEncountered;

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;
            if (_client != null)
            {
                // Raw traffic goes to this class's logger only while verbose logging is on.
                _client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
            }
        }

        public string Name => "Optris PIX Connect";

        public IReadOnlyCollection<IInputChannel> Channels => _channels;
        public bool IsAnalog => false;

        /// <summary>
        /// A client that lost its connection is still held, so IsRunning can be false while _client
        /// is non-null.
        /// </summary>
        public bool IsRunning => _client != null && _client.IsConnected;
        bool IPixConnectDevice.IsReady => IsRunning;

        public async Task StartAsync(IInputConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (!(configuration is PixConnectInputConfiguration cfg))
            {
                throw new ArgumentException($"{nameof(PixConnectInputConfiguration)} expected");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("PIX Connect input is already running.");
            }

            // A client whose connection the program closed is released before it is replaced.
            if (_client != null)
            {
                await StopAsync().ConfigureAwait(false);
            }

            var serFactory = new DefaultMessageSerializerFactory(MessageSerializerType.PixConnect);
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, serFactory, 2000, 2200);
            await client.ConnectAsync(cfg.ConnectionOptions).ConfigureAwait(false);

            _client = client;
            _clientStreamProcessor = _client.GetProcessor();

            // Reapplies the stored logging choice, which may have been made before any client
            // existed.
            SetVerboseLogging(_isVerboseLogging);
        }

        public async Task StopAsync()
        {
            if (_client == null)
            {
                throw new InvalidOperationException("PIX Connect input is not running.");
            }

            // Resetting clears the temperature so no stale reading remains after stopping.
            _channels.ForEach(ch => ch.ResetValue());
            if (_isEmbedded)
            {
                // Un-embedding needs a live connection; if it was lost, only the local flag is
                // cleared.
                if (IsRunning)
                {
                    await SetEmbedded(false).ConfigureAwait(true);
                }
                _isEmbedded = false;
            }
            _client.Dispose();
            _client = null;
        }

        public void ReadChannels()
        {
            if (!IsRunning || _clientStreamProcessor == null)
            {
                throw new InvalidOperationException("PIX Connect input is not running.");
            }

            var chTemp = _channels.Single();
            try
            {
                var req = new PixConnectReadMainTemperature();
                // Blocks until the response arrives; a failure surfaces here, wrapped by Result in
                // an AggregateException, and is handled by the catch below.
                var ret = _clientStreamProcessor.Send(req).Result;
                chTemp.LastValue = ret.TemperatureCelsius;
                _readErrorEncountered = false;
            }
            catch (Exception ex)
            {
                if (!_readErrorEncountered)
                {
                    Log.Error("PIX Connect value readout failed!", ex);
                }
                // On failure the channel is reset rather than left holding the previous
                // temperature.
                chTemp.ResetValue();
                _readErrorEncountered = true;
            }
        }

        public async Task SetEmbedded(bool isEmbedded)
        {
            if (!IsRunning || _clientStreamProcessor == null)
            {
                throw new InvalidOperationException("PIX Connect input is not running.");
            }

            var req = new PixConnectSetEmbedded(isEmbedded);
            var ret = await _clientStreamProcessor.Send(req).ConfigureAwait(true);
            // The response echoes the state the program applied, and a mismatch throws before
            // _isEmbedded changes.
            if (ret.IsEmbedded != isEmbedded)
            {
                throw new InvalidOperationException($"PIX Connect input received an invalid response: ({ret})");
            }

            _isEmbedded = isEmbedded;
        }

        public async Task SetWindowPosition(int left, int top, int width, int height)
        {
            if (!IsRunning || _clientStreamProcessor == null)
            {
                throw new InvalidOperationException("PIX Connect input is not running.");
            }

            var req = new PixConnectSetWindowPosition(left, top, width, height);
            // The response carries nothing that is needed; awaiting it only makes a failed request
            // throw here.
            _ = await _clientStreamProcessor.Send(req).ConfigureAwait(true);
        }

        public void Dispose()
        {
            // Refuses while any client is held, so a lost connection still needs StopAsync first.
            if (IsRunning || _client != null)
            {
                throw new InvalidOperationException("PIX Connect input must be stopped before disposing.");
            }
        }
    }
}
