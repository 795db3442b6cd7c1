/*
 * Drives a PulseGen serial output device. A static probe can identify a unit on a port, while an
 * instance connects to the device, configures it and then sends pulse positions. StartAsync opens
 * the serial client, reads the channel count and firmware version, optionally writes the output
 * and trigger modes, subscribes to device-initiated start/stop messages and builds the channel
 * array. StopAsync undoes all of that and resets every field. GetDeviceInfo and Flush read the
 * state that StartAsync fills in, so a successful start must come first. Client errors are raised
 * as error notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Protocols.DorriRoDevices.PulseGen;
using PulseGenOutputMode = Utility.Messaging.Protocols.PulseGen.PulseGenOutputMode;
using PulseGenTriggerMode = Utility.Messaging.Protocols.PulseGen.PulseGenTriggerMode;
using Utility.Messaging.Serial;
using Utility.Messaging.Utilities;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using Privenex.Domain.Devices.Resources;
using Privenex.Domain.Devices.Utilities;
using Privenex.Infrastructure;
using Utils.Logger;
using Privenex.Application.Requests.Measurement.Commands;

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// PulseGen output device.
    /// </summary>
    public class PulseGenOutputDevice : IIncrementalOutputDevice, ISerialDetectableOutputDevice
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Non-null exactly while the device is running. IsRunning is derived from it, and
        /// StopAsync clears it.
        /// </summary>
        private IMessageClient? _client;
        private IClientStreamProcessor? _clientStreamProcessor;
        private string? _deviceName;
        private string? _portName;
        private PulseGenOutputMode? _outputMode;
        private PulseGenTriggerMode? _triggerMode;
        /// <summary>
        /// Flags accumulate with |= during StartAsync and are reset to None only in StopAsync.
        /// </summary>
        private PulseGenFeatures _features;
        /// <summary>
        /// Holds one channel per effective output, which is half the physical count in differential
        /// mode. It is null while stopped.
        /// </summary>
        private IncrementalOutputChannel[]? _channels;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PulseGenOutputDevice));
        private bool _isVerboseLogging;
        /// <summary>
        /// Firmware versions at or above this value support querying and setting output and trigger
        /// modes. Older units are used without those features.
        /// </summary>
        private const int MinFirmwareVersionWithOutputAndTriggerModeFeatures = 5;

        /// <inheritdoc/>
        public string Name => "PulseGen";

        /// <inheritdoc/>
        public bool IsRunning => _client != null;

        /// <summary>
        /// Stricter than IsRunning: the client must exist and also report an open link.
        /// </summary>
        private bool IsConnected => _client != null && _client.IsConnected;

        /// <inheritdoc/>
        public string Description { get; private set; } = string.Empty;

        /// <inheritdoc/>
        public bool IsConnectedViaComPort => true;

        /// <inheritdoc/>
        public IReadOnlyCollection<IOutputChannel> Channels => _channels ?? Array.Empty<IOutputChannel>();

        /// <inheritdoc/>
        public IReadOnlyCollection<IIncrementalOutputChannel> IncrementalChannels => _channels ?? Array.Empty<IIncrementalOutputChannel>();

        /// <inheritdoc/>
        public event EventHandler<DeviceNotificationEventArgs>? NotificationOccurred;

        
        /// <summary>
        /// Initializes new instance of <see cref="PulseGenOutputDevice"/>.
        /// </summary>
        /// <param name="mediator">API to request commands from outside domain.</param>
        public PulseGenOutputDevice(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <inheritdoc/>
        public void SetVerboseLogging(bool isVerbose)
        {
            // The flag is kept even when no client exists, so StartAsync can apply it to the next
            // connection.
            _isVerboseLogging = isVerbose;
            if (_client != null)
            {
                _client.GetProcessor().RawMessagesLog = isVerbose ? Log : null;
            }
        }

        /// <summary>
        /// Tries to detect PulseGen output device.
        /// </summary>
        /// <param name="portName">Port to try to detect device on.</param>
        /// <param name="timeoutMs">Communication timeout.</param>
        /// <returns>Detected device, or <c>null</c> if no device was detected.</returns>
        public static async Task<PulseGenOutputDeviceInfo?> TryDetectAsync(string portName, int timeoutMs)
        {
            // Uses a throwaway client with the caller's timeout for both timeout arguments.
            var clientSerializerFactory = new DefaultMessageSerializerFactory(MessageSerializerType.DorriRoPulseGen);
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, clientSerializerFactory, timeoutMs, timeoutMs);

            try
            {
                var portOptions = new SerialPortOptions { PortName = portName };
                await client.ConnectAsync(portOptions).ConfigureAwait(false);
                var processor = client.GetProcessor();

                // Getting device info first also tests whether a PulseGen answers on the port. Any
                // failure in this block is caught below and turns into a null result.
                var deviceInfo = await CommunicationHelper.SendWithRetryOnMissingHandlerAsync(processor, new PulseGenGetDeviceInfo())
                    .ConfigureAwait(false);

                var deviceVersion = await processor.Send(new PulseGenGetVersion()).ConfigureAwait(false);

                PulseGenOutputMode? outputMode = null;
                PulseGenTriggerMode? triggerMode = null;
                var features = PulseGenFeatures.None;

                // For example, a unit reporting software version 4 is still detected, but with
                // null modes and PulseGenFeatures.None.
                if (deviceVersion.SoftwareVersion >= MinFirmwareVersionWithOutputAndTriggerModeFeatures)
                {
                    var outputModeReply = await processor.Send(new PulseGenGetOutputMode()).ConfigureAwait(false);
                    var triggerModeReply = await processor.Send(new PulseGenGetTriggerMode()).ConfigureAwait(false);
                    outputMode = outputModeReply.OutputMode;
                    triggerMode = triggerModeReply.TriggerMode;
                    features |= PulseGenFeatures.OutputMode | PulseGenFeatures.TriggerMode;
                }

                // The display name uses the same format that StartAsync stores for GetDeviceInfo.
                return new PulseGenOutputDeviceInfo(
                    $"PulseGen {deviceInfo.ChannelCount}CH ({portName})",
                    portName,
                    outputMode,
                    triggerMode,
                    features);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Runs on success and failure alike, so detection never keeps the port open.
                client.Dispose();
            }
        }


        /// <inheritdoc/>
        public async Task StartAsync(IOutputConfiguration configuration)
        {
            if (configuration is not PulseGenOutputConfiguration pulseGenConfig)
            {
                throw new ArgumentException($"{nameof(PulseGenOutputConfiguration)} expected.");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("PulseGen output is already running.");
            }


            // The two timeout arguments are fixed values here, unlike the caller-supplied timeout
            // used in detection.
            var clientSerializerFactory = new DefaultMessageSerializerFactory(MessageSerializerType.DorriRoPulseGen);
            var client = ConnectionFactory.CreateClient(ConnectionType.Serial, clientSerializerFactory, 2000, 2200);
            client.ErrorOccurred += ClientOnErrorOccurred;

            // _client is assigned only after ConnectAsync succeeds. If connecting throws, no state
            // is stored and IsRunning stays false.
            await client.ConnectAsync(pulseGenConfig.ConnectionOptions).ConfigureAwait(false);
            _client = client;
            _clientStreamProcessor = _client.GetProcessor();
            // Reapplies any verbose setting made before the client existed.
            SetVerboseLogging(_isVerboseLogging);

            try
            {
                var deviceInfo = await CommunicationHelper.SendWithRetryOnMissingHandlerAsync(
                    _clientStreamProcessor, new PulseGenGetDeviceInfo()
                ).ConfigureAwait(false);

                // Differential mode pairs physical channels, so an odd count cannot be split and
                // the start is aborted.
                if (pulseGenConfig.OutputMode == PulseGenOutputMode.Differential && deviceInfo.ChannelCount % 2 != 0)
                {
                    throw new InvalidOperationException(
                        $"Unexpected odd channel count ({deviceInfo.ChannelCount}) in " +
                        $"{nameof(PulseGenOutputMode.Differential)} output mode."
                    );
                }

                var deviceVersion = await _clientStreamProcessor.Send(new PulseGenGetVersion()).ConfigureAwait(false);

                // Modes are written only when the firmware supports them and both are configured.
                // Otherwise the device keeps its own modes and the cached modes stay null.
                if (deviceVersion.SoftwareVersion >= MinFirmwareVersionWithOutputAndTriggerModeFeatures &&
                    pulseGenConfig.OutputMode != null && pulseGenConfig.TriggerMode != null)
                {
                    await _clientStreamProcessor.Send(new PulseGenSetOutputMode(pulseGenConfig.OutputMode.Value))
                        .ConfigureAwait(false);

                    await _clientStreamProcessor.Send(new PulseGenSetTriggerMode(pulseGenConfig.TriggerMode.Value))
                        .ConfigureAwait(false);

                    _outputMode = pulseGenConfig.OutputMode;
                    _triggerMode = pulseGenConfig.TriggerMode;
                    _features |= (PulseGenFeatures.OutputMode | PulseGenFeatures.TriggerMode);
                }

                SubscribeEvents(_clientStreamProcessor);

                // For example, 8 physical channels in differential mode give 4 effective channels.
                // In any other mode all 8 are used.
                var effectiveChannelCount = pulseGenConfig.OutputMode == PulseGenOutputMode.Differential
                    ? deviceInfo.ChannelCount / 2
                    : deviceInfo.ChannelCount;

                Description = $"{effectiveChannelCount} {Strings.Channels}";
                // ToArray materializes the lazy sequence once, so the same channel objects persist
                // until StopAsync.
                _channels = RecreateOutputChannels(effectiveChannelCount, pulseGenConfig.DefaultIncrementSize).ToArray();
                _portName = pulseGenConfig.ConnectionOptions.PortName;
                _deviceName = $"PulseGen {deviceInfo.ChannelCount}CH ({_portName})";

                Log.Info($"{_deviceName} " +
                         $"(HW: {deviceVersion.HardwareVersion}, SW: {deviceVersion.SoftwareVersion}) " +
                         $"connected ({deviceInfo.ChannelCount} physical: {effectiveChannelCount} effective channels " +
                         $"in {pulseGenConfig.OutputMode} mode).");
            }
            catch (Exception ex)
            {
                // The client is already assigned at this point, so StopAsync can tear down the
                // partial start before the exception leaves.
                await StopAsync().ConfigureAwait(false);
                if (ex is TimeoutException)
                {
                    // Timeouts are rethrown as a localized "device not responding" error with the
                    // original as the inner exception. Other exceptions are rethrown unchanged.
                    throw new LocalizableException(Strings.ResourceManager, nameof(Strings.DeviceIsNotResponding), ex);
                }
                throw;
            }
        }

        /// <inheritdoc/>
        public Task StopAsync()
        {
            // Stopping twice throws, so callers must track whether the device is running.
            if (!IsRunning)
            {
                throw new InvalidOperationException("PulseGen output is already stopped.");
            }

            // Handlers are detached before the client is disposed, and every cached value is reset
            // so a later StartAsync starts from a clean state.
            UnsubscribeEvent();
            _client!.ErrorOccurred -= ClientOnErrorOccurred;
            _client.Dispose();
            _client = null;

            _clientStreamProcessor = null;
            _deviceName = null;
            _portName = null;
            _outputMode = null;
            _triggerMode = null;
            _features = PulseGenFeatures.None;
            _channels = null;
            
            return Task.CompletedTask;
        }
         

        /// <summary>
        /// Gets information about the device
        /// </summary>
        /// <returns>Device connection and features information</returns>
        public SerialDeviceInfo GetDeviceInfo()
        {

            if (!IsConnected)
            {
                throw new InvalidOperationException("PulseGen output must be running first!");
            }

            // Name and port are set at the end of a successful StartAsync, so a connected device
            // should always have them.
            if (_deviceName == null)
            {
                throw new InvalidOperationException("Logic error - device name is not set.");
            }

            if (_portName == null)
            {
                throw new InvalidOperationException("Logic error - port name is not set.");
            }

            return new PulseGenOutputDeviceInfo(_deviceName, _portName, _outputMode, _triggerMode, _features);
        } 

        /// <inheritdoc/>
        public void Flush()
        {
            if (!IsConnected || _channels == null || _clientStreamProcessor == null)
            {
                throw new InvalidOperationException("PulseGen output is not running.");
            }

            // Sends one position per channel in channel order. A null LastValue becomes 0 and
            // fractions are truncated by the int cast, so 12.7 is sent as 12.
            var positions = _channels.Select(ch => (int)(ch.LastValue ?? 0)).ToArray();
            try
            {
                // The call blocks on Wait, so failures arrive wrapped in an AggregateException.
                _clientStreamProcessor.Send(
                    new PulseGenIssuePulses(positions)
                ).Wait();
            }
            catch (AggregateException e)
            {
                // The inner timeout is unwrapped into the same localized error that StartAsync
                // raises.
                if (e.InnerException is TimeoutException)
                {
                    throw new LocalizableException(Strings.ResourceManager, nameof(Strings.DeviceIsNotResponding), e.InnerException);
                }
                throw;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Dispose releases nothing itself. It only enforces that StopAsync, which disposes the
            // client, ran first.
            if (IsRunning)
            {
                throw new InvalidOperationException("PulseGen output must be stopped before disposing.");
            }
        }


        /// <summary>
        /// Names the channels by index ("0", "1", …), each starting with the configured default
        /// increment size.
        /// </summary>
        private static IEnumerable<IncrementalOutputChannel> RecreateOutputChannels(
            int channelCount,
            double defaultIncrementSize)
        {
            for (var i = 0; i < channelCount; i++)
            {
                yield return new IncrementalOutputChannel(i.ToString(), defaultIncrementSize);
            }
        }

        private void SubscribeEvents(IClientStreamProcessor processor)
        {
            // Lets the device itself request starting or stopping a measurement.
            processor.SubscribeMessageType<PulseGenStartMeasuring>(OnStartMeasuring);
            processor.SubscribeMessageType<PulseGenStopMeasuring>(OnStopMeasuring);
        }

        private void UnsubscribeEvent()
        {
            // Removes the two measuring handlers through the shared EventNotifier.EventAggregator.
            EventNotifier.EventAggregator.UnsubscribeMessageType<PulseGenStartMeasuring>(OnStartMeasuring);
            EventNotifier.EventAggregator.UnsubscribeMessageType<PulseGenStopMeasuring>(OnStopMeasuring);
        }

        private void OnStopMeasuring(PulseGenStopMeasuring message)
        {
            try
            {
                // Blocks until the application handles the request. Failures are logged and not
                // rethrown, so the message handler never throws.
                _mediator.Send(new StopMeasurement()).Wait();
            }
            catch (Exception e)
            {
                Log.Error("Stop measurement via PulseGen output failed.", e);
            }
        }

        private void OnStartMeasuring(PulseGenStartMeasuring message)
        {
            try
            {
                // Same pattern as stopping: wait for the mediator and log any failure instead of
                // propagating it.
                _mediator.Send(new StartMeasurement()).Wait();
            }
            catch (Exception e)
            {
                Log.Error("Start measurement via PulseGen output failed.", e);
            }
        }


        private void ClientOnErrorOccurred(object? sender, EventArgs e)
        {
            // Ignores the event when the device is already stopped or the client carries no
            // exception.
            if (_client?.ErrorException == null) return;
            Log.Error("Error occurred on PulseGen output.", _client.ErrorException);
            // Surfaces the client error message to listeners as an error notification.
            NotificationOccurred?.Invoke(this, new DeviceNotificationEventArgs(_client.ErrorException.Message, NotificationType.Error));
        }

    }
}
