/*
 * Wraps a serial message server set up for the HP Video protocol as an output device with four
 * fixed channels. The constructor builds the channel list and the server, subscribes to server
 * errors and applies the current verbose-logging flag. StartAsync opens the configured COM port
 * and records its name, GetDeviceInfo reports that name, and StopAsync clears it. Server errors
 * are logged and passed on through NotificationOccurred. GetLastValues copies the last value of
 * each channel, and Dispose needs the device stopped before it detaches the error handler and
 * disposes the server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Infrastructure;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.HpVideo;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    public class HpVideoOutputDevice : ISerialDetectableOutputDevice, IHpVideoOutputDevice
    {
        #region Variables, Properties and Events

        /// <summary>
        /// Shared by all instances, and also handed to the server as its raw-message log when
        /// verbose logging is on.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(HpVideoOutputDevice));

        private readonly IMessageServer _server;
        /// <summary>
        /// Holds the four channel fields in a fixed order; Channels exposes this list only while
        /// the server runs.
        /// </summary>
        private readonly IReadOnlyCollection<IOutputChannel> _channels;
        /// <summary>
        /// Set by StartAsync and cleared by StopAsync; GetDeviceInfo refuses to answer while it is
        /// null.
        /// </summary>
        private string _portName;
        /// <summary>
        /// Starts false, so the constructor's SetVerboseLogging call switches raw logging off until
        /// a caller turns it on.
        /// </summary>
        private bool _isVerboseLogging;

        /// <summary>
        /// Each channel is also kept in its own field so GetLastValues can read it by role rather
        /// than by position.
        /// </summary>
        private readonly OutputChannel _extensionMmChannel = new OutputChannel("L");
        private readonly OutputChannel _transversalStrainChannel = new OutputChannel("Q");
        private readonly OutputChannel _secondExtensionMmChannel = new OutputChannel("A");
        private readonly OutputChannel _secondTransversalStrainChannel = new OutputChannel("B");

        public HpVideoOutputDevice(IMediator mediator)
        {
            _channels = new List<IOutputChannel>
            {
                _extensionMmChannel,
                _transversalStrainChannel,
                _secondExtensionMmChannel,
                _secondTransversalStrainChannel
            };

            var messageFactory = new DefaultMessageSerializerFactory(MessageSerializerType.HpVideo, null);
            // Set the response timeout to a very high value, because the HP Video protocol
            // is an input-only protocol, so the application will never "wait for response",
            // but the size of the responses is very large. Everything else will cause
            // unnecessary pauses in the processing of incoming messages.
            // However, error messages are still properly handled and return immediately.
            _server = ConnectionFactory.CreateServer(ConnectionType.Serial, messageFactory, mediator, EventNotifier.EventAggregator, 2000);
            // The matching unsubscribe is in Dispose.
            _server.ErrorOccurred += ServerOnErrorOccurred;

            SetVerboseLogging(_isVerboseLogging);
        }

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;
            // Giving the server the class logger turns raw message logging on; null turns it off.
            _server.RawMessagesLog = isVerbose ? Log : null;
        }

        public string Name => "HP Video";

        public string Description => "Limess Protocol";

        /// <summary>
        /// While stopped, every call returns a new empty list, so callers see no channels rather
        /// than stale ones.
        /// </summary>
        public IReadOnlyCollection<IOutputChannel> Channels => IsRunning ?  _channels: new List<IOutputChannel>();

        public bool IsRunning => _server.IsRunning;

        public bool IsConnectedViaComPort => true;

        #endregion

        #region IOutputDevice Implementation

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public Task StartAsync(IOutputConfiguration configuration)
        {
            // A null or wrongly typed configuration fails the pattern match and raises
            // ArgumentException.
            if (!(configuration is Configurations.HpVideoConfiguration hpConfig)) throw new ArgumentException("HpVideoConfiguration expected.");

            if (IsRunning) throw new InvalidOperationException("HP Video output is already running.");

            // The port name is stored only after Start returns, so if Start throws, _portName
            // keeps its earlier value.
            _server.Start(hpConfig.ComPort);
            _portName = hpConfig.ComPort.PortName;
            // Starting is synchronous; the returned task is already complete.
            return Task.FromResult(0);
        }

        public async Task StopAsync()
        {
            if (!IsRunning) throw new InvalidOperationException("HP Video output is already stopped.");
            // Cleared before the awaited stop.
            _portName = null;
            await _server.StopAsync().ConfigureAwait(false);
        }

        public void Flush()
        {
            // HP Video (serial) outputs are continuous and hence are being sent non-stop.
            // Explicit flushing does not do anything.
        }


        public SerialDeviceInfo GetDeviceInfo()
        {
            if (!IsRunning) throw new InvalidOperationException("HP Video output must be running first!");
            if (_portName == null) throw new InvalidOperationException("Logic error - port name is not set.");

            // The port name serves as both the device name and the port name.
            return new ComPortDeviceInfo(_portName, _portName);
        }

        public void Dispose()
        {
            // Disposing a running server is refused, so StopAsync must come first.
            if (IsRunning) throw new InvalidOperationException("HP Video output must be stopped before disposing.");

            _server.ErrorOccurred -= ServerOnErrorOccurred;

            _server.Dispose();
        }

        #endregion

        #region Other Methods

        private void ServerOnErrorOccurred(object sender,  EventArgs e)
        {
            // An error event that has no exception attached to the server is ignored, and no
            // notification is raised.
            if (_server.ErrorException != null)
            {
                Log.Error("Error occurred on HP Video output.", _server.ErrorException);
                NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(_server.ErrorException.Message, NotificationType.Error));
            }
        }

        /// <summary>
        /// Builds a new snapshot on each call from the four channel fields.
        /// </summary>
        public HpVideoValues GetLastValues() => new HpVideoValues
        {
            ExtensionMm = _extensionMmChannel.LastValue,
            TransversalStrain = _transversalStrainChannel.LastValue,
            SecondExtensionMm = _secondExtensionMmChannel.LastValue,
            SecondTransversalStrain = _secondTransversalStrainChannel.LastValue
        };

        #endregion
    }
}
