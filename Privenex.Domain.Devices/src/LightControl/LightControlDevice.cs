/*
 * Drives a relay unit over a serial port with the Spinel97 protocol and turns its input
 * notifications into measurement start and stop requests. Connect opens the port and reads the
 * device version. It then either enables input notifications, for descriptions starting with
 * "Quido", or reads and writes the trigger mode through user data. Only when all steps succeed are
 * the port, device and cached info stored and listening started. Outputs 1 and 2 are switched and
 * read together, notification packets are handled on the thread pool, and Disconnect, also run by
 * Dispose, switches the outputs off and releases everything.
 */
namespace Privenex.Domain.Devices.LightControl
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using MediatR;

    using Papouch.Communication;
    using Papouch.Spinel;
    using Papouch.Spinel.Spinel97;
    using Papouch.Spinel.Spinel97.Device;
    using Papouch.Spinel.Spinel97.Device.Quido;

    using Privenex.Application.Requests.Measurement.Commands;
    using Privenex.Infrastructure;

    using Utils.Logger;

    using ILogger = Utils.Logger.ILogger;

    /// <summary>
    /// Represents one relay device connected via serial port.
    /// </summary>
    public class LightControlDevice : ILightControlDevice
    {
        /// <summary>
        /// The number of outputs switched by SetState and read by GetStateAsync, counted from
        /// output 1.
        /// </summary>
        private const int OutputCount = 2;
        /// <summary>
        /// Write timeout in milliseconds that Connect applies to the port; TryDetect uses the
        /// caller's timeout instead.
        /// </summary>
        private const int WriteTimeoutMs = 500;

        private const string QuidoDeviceIdentifier = "Quido";
        private const byte DeviceAddress = 254;
        private const byte InputStateNotificationInst = 0x0D; // 13, input state notification
        private const byte SetUserDataInst = 0xE2; // 226, set custom data
        private const byte GetUserDataInst = 0xF2; // 242, query user data
        /// <summary>
        /// A user-data reply whose INST equals this value counts as success.
        /// </summary>
        private const byte AckOk = 0;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(LightControlDevice));

        private readonly IMediator _mediator;

        /// <summary>
        /// Set together with _port only at the end of a successful Connect, and cleared by
        /// Disconnect.
        /// </summary>
        private Quido _quido;
        /// <summary>
        /// A null port makes IsConnected false, which every public operation checks first.
        /// </summary>
        private CiSerialPort _port;

        // Cached information obtained at the time of Connect(), always non-null while IsConnected.
        private string _deviceName;
        private string _portName;
        private LightControlTriggerMode? _triggerMode;
        private bool _isTriggerModeAdjustable;

        public LightControlDevice(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Determines if device is connected.
        /// </summary>
        public bool IsConnected => _port is { } port && port.IsConnected();

        /// <summary>
        /// Attempts to detect a Quido device on the specified COM port without starting a full connection.
        /// </summary>
        internal static LightControlDeviceInfo TryDetect(string portName, int timeoutMs)
        {
            var port = new CiSerialPort();
            var device = new Quido(port, DeviceAddress);
            try
            {
                var deviceVersion = TryConnect(port, device, portName, timeoutMs);
                // `?.Valid != true` covers both a null version, when the info command failed, and
                // a version reported as invalid.
                if (deviceVersion?.Valid != true)
                    return null;

                // Quido devices are never queried, so they report the enum's zero value with
                // IsTriggerModeAdjustable false. Other devices count as adjustable only when the
                // query returns a defined mode.
                var triggerMode = IsQuidoDevice(deviceVersion) ? null : GetTriggerMode(device);
                bool isTriggerModeAdjustable = triggerMode.HasValue;
                var mode = triggerMode.GetValueOrDefault();

                return new LightControlDeviceInfo(deviceVersion.Description, portName, mode, isTriggerModeAdjustable);
            }
            catch
            {
                // Any failure, including a port that cannot be opened or a timeout, is reported as
                // "not detected" instead of being thrown.
                return null;
            }
            finally
            {
                // Detection never keeps a connection, so the port is closed whatever the outcome,
                // and closing errors are only logged.
                if (port.IsConnected())
                {
                    try
                    {
                        port.Close(true);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to close serial port during TryConnect cleanup.", e);
                    }
                }
            }
        }

        private static SpinelDeviceVersion TryConnect(CiSerialPort ciSerialPort, Quido quido, string portName, int writeTimeoutMs)
        {
            // The baud rate is fixed at 115200. The timeout is set only after the port opened
            // successfully; a failed open throws the localized OpenPortFailed.
            var settings = $"provider=SERIAL_PORT;PortName={portName};BaudRate=115200";
            if (!ciSerialPort.Open(settings, true))
                throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.OpenPortFailed));

            ciSerialPort.WriteTimeout = writeTimeoutMs;
            return GetDeviceVersion(quido);
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        public void Connect(ILightControlConfiguration configuration)
        {
            var port = new CiSerialPort();
            var quido = new Quido(port, DeviceAddress);
            try
            {
                var deviceVersion = TryConnect(port, quido, configuration.PortName, WriteTimeoutMs);
                // A null version also lands here, so a device that does not answer the info
                // command is reported as unexpected.
                if (deviceVersion?.Valid != true)
                    throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.LightControlUnexpectedDevice));

                Log.Info($"Light control device {deviceVersion.Description} connected.");

                bool isTriggerModeAdjustable = false;

                // Quido-named devices must accept auto-notify, or Connect fails; other devices
                // never get notifications enabled.
                if (IsQuidoDevice(deviceVersion))
                {
                    // Quido supports input state notifications - required, no fallback.
                    if (!quido.CmdSetAutoNotify(true))
                        throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.LightControlEnableNotificationsFailed));

                    Log.Info("Input notifications enabled.");
                }
                else
                {
                    // Not a Quido - assume it supports trigger mode adjustment via GetUserData / SetUserData.
                    isTriggerModeAdjustable = GetTriggerMode(quido).HasValue;
                    if (isTriggerModeAdjustable && !SetTriggerMode(quido, configuration.TriggerMode))
                        throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.LightControlSetTriggerFailed));
                }

                // Fields are assigned only after every check has passed, so a failed Connect
                // leaves the previous state untouched. The handler is attached before StartListen.
                _quido = quido;
                _port = port;
                _quido.OnPacketReceive += Quido_OnPacketReceived;
                _quido.StartListen();

                _deviceName = deviceVersion.Description;
                _portName = configuration.PortName;
                // The configured mode is cached even for non-adjustable devices, so GetDeviceInfo
                // reports the configuration's value for them.
                _triggerMode = configuration.TriggerMode;
                _isTriggerModeAdjustable = isTriggerModeAdjustable;
            }
            catch (Exception e)
            {
                // Disconnect will not be called after exception, so close the port here if connected.
                try
                {
                    if (port.IsConnected())
                        port.Close(true);
                }
                catch (Exception closingException)
                {
                    Log.Error("Failed to close serial port during Connect cleanup.", closingException);
                }
                // Timeouts are rewrapped as the localized DeviceIsNotResponding with the original
                // as inner exception. Every other exception, including the localized ones above,
                // is rethrown unchanged.
                if (e is TimeoutException)
                    throw new LocalizableException(Resources.Strings.ResourceManager, nameof(Resources.Strings.DeviceIsNotResponding), e);
                throw;
            }
        }

        /// <summary>
        /// Disconnects device.
        /// </summary>
        public void Disconnect()
        {
            if (_quido != null)
            {
                // Listening stops and the handler is removed first, so no notification starts a
                // measurement during teardown.
                _quido.StopListen();
                _quido.OnPacketReceive -= Quido_OnPacketReceived;
            }

            // Outputs are switched off while the port is still open and _quido is still set,
            // because SetState needs both.
            if (IsConnected)
                SetState(false);

            if (_port != null)
            {
                _port.Close(true);
                _port = null;
                Log.Info("Light control device disconnected.");
            }

            _quido = null;

            // Clearing the cache makes GetDeviceInfo throw after a disconnect.
            _deviceName = null;
            _portName = null;
            _triggerMode = null;
            _isTriggerModeAdjustable = false;
        }

        /// <summary>
        /// Gets device information.
        /// </summary>
        /// <exception cref="InvalidOperationException">Device is not in running state or is already cleaned up.</exception>
        public LightControlDeviceInfo GetDeviceInfo()
        {
            if (!IsConnected || _quido == null)
                throw new InvalidOperationException("Light control device must be running first!");

            if (_deviceName == null)
                throw new InvalidOperationException("Logic error - device name is not set.");

            if (_portName == null)
                throw new InvalidOperationException("Logic error - port name is not set.");

            if (!_triggerMode.HasValue)
                throw new InvalidOperationException("Logic error - trigger mode is not set.");

            return new LightControlDeviceInfo(_deviceName, _portName, _triggerMode.Value, _isTriggerModeAdjustable);
        }

        /// <summary>
        /// Gets current state of the device asynchronously.
        /// </summary>
        public Task<bool> GetStateAsync()
        {
            if (!IsConnected || _quido == null)
                throw new InvalidOperationException("Light control device is not running.");

            // A failed read is reported as off, not thrown.
            if (!_quido.CmdGetOutputs(out var outputsState))
                return Task.FromResult(false);

            // True if either output is on; for example, outputs [false, true] give true.
            for (int i = 0; i < OutputCount; i++)
            {
                if (outputsState[i])
                    return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Sets state of the device.
        /// </summary>
        /// <returns><see langword="true"/> if requested command was applied to any output on device, <see langword="false"/> otherwise.</returns>
        public bool SetState(bool value)
        {
            if (!IsConnected || _quido == null)
                throw new InvalidOperationException("Light control device is not running.");

            // Using the relays as triggers I'm not positive that they would be switched simultaneously
            //  - hence a lag between relays switching.
            // The lag is dependent on processing of the command, hopefully shouldn't vary too much.
            var successfullyAppliedAtLeastOnce = false;
            const byte timeInMsWithoutCommand = 0;
            // Switching stops at the first rejected command. If output 1 succeeds and output 2
            // fails, the result is true even though only one relay changed.
            for (int outputNumber = 1; outputNumber <= OutputCount; outputNumber++)
            {
                if (!_quido.CmdSetOutput((byte)outputNumber, value, timeInMsWithoutCommand))
                    break;

                successfullyAppliedAtLeastOnce = true;
            }

            return successfullyAppliedAtLeastOnce;
        }

        private static SpinelDeviceVersion GetDeviceVersion(Quido quido)
        {
            // A failed info command gives null, which Connect and TryDetect both treat as an
            // invalid device.
            if (!quido.CmdGetInfo(out var deviceVersion))
                return null;

            return deviceVersion;
        }

        private static bool IsQuidoDevice(SpinelDeviceVersion deviceVersion)
        {
            // A case-sensitive prefix match on the reported description.
            return deviceVersion.Description.StartsWith(QuidoDeviceIdentifier);
        }

        private static bool SetTriggerMode(Quido quido, LightControlTriggerMode triggerMode)
        {
            // Rising is written as 0 and Falling as 1; any other value throws before anything is
            // sent.
            byte modeByte = triggerMode switch
            {
                LightControlTriggerMode.Rising => 0,
                LightControlTriggerMode.Falling => 1,
                _ => throw new ArgumentOutOfRangeException(nameof(triggerMode), triggerMode, null)
            };

            // Two data bytes: a leading 0, then the mode byte that GetTriggerMode reads back from
            // SDATA[1].
            var sdata = new byte[] { 0, modeByte };
            var ctrl = new PacketSpinel97(SetUserDataInst, sdata);
            
            PacketSpinel97 status = default;
            if (!quido.SendAndReceive(ref ctrl, ref status))
                return false;

            if (status.INST != AckOk)
            {
                Log.Error($"Failed to set trigger mode. Response code: {(ResponseACK)status.INST}");
                return false;
            }

            Log.Info($"Trigger mode set to '{triggerMode}'.");
            return true;
        }

        private static LightControlTriggerMode? GetTriggerMode(Quido quido)
        {
            var getControl = new PacketSpinel97(GetUserDataInst);
            PacketSpinel97 getStatus = default;

            // The reply must arrive, carry the OK code and have at least two data bytes, since the
            // mode is in the second byte.
            if (!quido.SendAndReceive(ref getControl, ref getStatus) || getStatus.INST != AckOk || getStatus.SDATA.Length < 2)
            {
                Log.Warn("Failed to query trigger mode from device.");
                return null;
            }

            var value = getStatus.SDATA[1];
            // Only bytes that are defined values of the enum are accepted. Anything else logs a
            // warning and yields null, which Connect treats as not adjustable.
            if (Enum.IsDefined(typeof(LightControlTriggerMode), (int)value))
                return (LightControlTriggerMode)value;

            Log.Warn($"Received invalid trigger mode value: {value}");
            return null;
        }

        private void Quido_OnPacketReceived(PacketSpinel97 packet)
        {
            // Only input state notifications with at least one data byte are handled; every other
            // packet is ignored.
            if (packet.INST != InputStateNotificationInst || packet.SDATA.Length == 0)
                return;


            // Quido device uses 2 digital inputs: DI1 and DI2.
            // SDATA[0] reports only LSB 2 bits of the activated inputs (bit 0 represents DI1, bit 1 DI2).
            // the device can also report 0x0f.
            // The value can be 0, 1, 2 or 3.
            _ = Task.Run(async () =>
            {
                // The work runs on the thread pool so the receive callback returns at once.
                // Nothing awaits the task, so exceptions are caught and logged here.
                try
                {
                    var inputState = packet.SDATA[0];
                    await ProcessPacketAsync(inputState).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to process input state notification packet.", ex);
                }
            });
        }

        private async Task ProcessPacketAsync(byte inputBits)
        {
            // Any nonzero input byte starts a measurement and zero stops one; for example, 0x02
            // (only DI2 active) sends StartMeasurement.
            if (inputBits > 0)
            {
                // Binary text padded to eight digits for the log, so 3 becomes 00000011.
                string bits = Convert.ToString(inputBits, 2).PadLeft(8, '0');

                Log.Info($"LightControl input activation detected. Raw=0x{inputBits:X2} Binary={bits} -> Starting measurement.");
                await _mediator.Send(new StartMeasurement(), CancellationToken.None).ConfigureAwait(false);
            }
            else
            {
                Log.Info("LightControl input cleared (no active inputs) -> Stopping measurement.");
                await _mediator.Send(new StopMeasurement(), CancellationToken.None).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            // A second call finds _quido and _port null, so it only resets the cached fields.
            Disconnect();
        }
    }
}
