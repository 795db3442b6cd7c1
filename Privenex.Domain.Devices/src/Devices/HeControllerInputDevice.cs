/*
 * Drives a controller device over a serial connection and exposes its absolute position channel.
 * StartAsync connects a client, hooks its disconnect and error events, and checks that the
 * controller responds by sending a stop-all command. If that check fails, the connection is torn
 * down and the exception is rethrown. StartTest, StopAll and NotifyPointCenterDistanceMm go
 * through the client's processor and need a running client. The constructor subscribes to
 * measurement notifications so that the end of a real-time measurement sends stop-all, and Dispose
 * removes that subscription once the device is stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Infrastructure;
using MediatR;
using MoreLinq.Extensions;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.HeController;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Privenex.Domain.Devices.Devices
{
    public class HeControllerInputDevice : IHeControllerDeviceInternal
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(HeControllerInputDevice));

        /// <summary>
        /// The single position channel, in millimetres; nothing here writes a value to it, it is
        /// only reset on stop.
        /// </summary>
        private readonly IReadOnlyList<InputChannel> _channels;

        private IMessageClient? _client;

        private bool _isVerboseLogging;

        public HeControllerInputDevice()
        {
            _channels = new InputChannel[]
            {
                new("Absolute Position", null,"mm")
            };
            
            // Subscribed for the object's lifetime, not per start, so notifications also arrive
            // while stopped; the handler checks IsRunning.
            EventNotifier.Subscribe<MeasurementNotification>(OnMeasurementNotification);
        }

        public string Name => "HE Controller";

        public bool IsRunning => _client?.IsConnected == true;

        /// <summary>
        /// The explicit implementation reports the device as ready exactly when it is connected.
        /// </summary>
        bool IHeControllerDevice.IsReady => IsRunning;

        public IReadOnlyCollection<IInputChannel> Channels => _channels;

        public bool IsAnalog => false;

        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        public void SetVerboseLogging(bool isVerbose)
        {
            _isVerboseLogging = isVerbose;

            if (_client != null)
            {
                _client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
            }
        }

        public async Task StartAsync(IInputConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (!(configuration is HeControllerInputConfiguration inputConfiguration))
            {
                throw new ArgumentException($"{nameof(HeControllerConfiguration)} expected");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("HE Controller is already running.");
            }

            var factory = new DefaultMessageSerializerFactory(MessageSerializerType.HeController);
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, factory);
            // Handlers are attached before connecting, and Stop detaches both.
            client.ServerDisconnected += ClientOnServerDisconnected;
            client.ErrorOccurred += ClientOnErrorOccurred;
            await client.ConnectAsync(inputConfiguration.ConnectionOptions, default).ConfigureAwait(false);
            // Assigned before verification so that StopAsync in the catch block can find and
            // release the client.
            _client = client;
            
            SetVerboseLogging(_isVerboseLogging);

            var processor = _client.GetProcessor();
            try
            {
                await VerifyFirmwareVersion(processor).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Stop resets the channel, detaches the handlers and disposes of the client;
                // throw; then rethrows the original exception with its stack trace.
                await StopAsync().ConfigureAwait(false);
                throw;
            }
        }

        public Task StopAsync()
        {
            Stop();
            return Task.CompletedTask;
        }

        private void Stop()
        {
            // Checks only for a client, not IsRunning, so a client that has already disconnected
            // can still be released.
            if (_client == null)
            {
                throw new InvalidOperationException("HE Controller is not running.");
            }

            _channels.ForEach(ch => ch.ResetValue());

            _client.ServerDisconnected -= ClientOnServerDisconnected;
            _client.ErrorOccurred -= ClientOnErrorOccurred;
            _client.Dispose();
            _client = null;
        }
        
        // Me must keep this method for compatibility with the input device manager.
        public void ReadChannels()
        {
        }
        
        public async Task StartTest()
        {
            if (!IsRunning || _client == null)
            {
                throw new InvalidOperationException("HE Controller is not running.");
            }
            
            // The log entry is written only after Send completes without throwing.
            await _client.GetProcessor().Send(new HeControllerStartTestCommand()).ConfigureAwait(false);

            Log.Info("HE controller started test.");
        }

        public async Task StopAll()
        {
            if (!IsRunning || _client == null)
            {
                throw new InvalidOperationException("HE Controller is not running.");
            }

            await _client.GetProcessor().Send(new HeControllerStopAllCommand()).ConfigureAwait(false);
        }
        
        // ReSharper disable once InconsistentNaming
        public void NotifyPointCenterDistanceMm(double distanceMm)
        {
            if (!IsRunning || _client == null)
            {
                throw new InvalidOperationException("HE Controller is not running.");
            }

            // .Wait() blocks until the publish completes, and a failure surfaces as an
            // AggregateException.
            _client.GetProcessor().Publish(new HeControllerPointCenterDistanceNotification(distanceMm)).Wait();
        }

        private static async Task VerifyFirmwareVersion(IClientStreamProcessor processor)
        {
            try
            {
                // Stop-all serves as a probe. Only a timeout is turned into a clearer message;
                // other exceptions pass through unchanged.
                await processor.Send(new HeControllerStopAllCommand()).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                throw new TimeoutException("HE Controller is not responding. Probably not connected.");
            }
        }
        
        private void ClientOnServerDisconnected(object? sender, EventArgs e)
        {
            Log.Warn("Server closed the connection.");
            // Stop releases the client even though it already reports disconnected.
            Stop();
            // The warning is raised after Stop, so listeners see a device that is already stopped.
            NotificationOccurred?.Invoke(
                this,
                new DeviceNotificationEventArgs("HE Controller closed the connection.", NotificationType.Warning));
        }

        private void ClientOnErrorOccurred(object? sender, EventArgs e)
        {
            if (_client?.ErrorException != null)
            {
                Log.Error("Error occurred on HE Controller.", _client.ErrorException);
                NotificationOccurred?.Invoke(
                    this,
                    new DeviceNotificationEventArgs(_client.ErrorException.Message, NotificationType.Error));
            }
        }
        
        /// <summary>
        /// async void because it is an event callback; the try/catch keeps a failed StopAll from
        /// escaping the handler.
        /// </summary>
        private async void OnMeasurementNotification(MeasurementNotification notification)
        {
            // Stop all when real-time measurement is finished.
            if (IsRunning && notification.IsRealtimeMeasurement && notification.Status == MeasurementStatusType.Stopped)
            {
                try
                {
                    await StopAll().ConfigureAwait(false);
                    Log.Info("HE Controller stopped all.");
                }
                catch (Exception e)
                {
                    Log.Error("Stop All command failed.", e);
                }
            }
        }

        public void Dispose()
        {
            // Requires Stop to have released the client first; a client that has disconnected but
            // not been released also blocks disposal.
            if (IsRunning || _client != null)
            {
                throw new InvalidOperationException("HE Controller must be stopped before disposing.");
            }
            
            // Removes the constructor's subscription so the notifier no longer calls into a
            // disposed device.
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
        }
    }
}
