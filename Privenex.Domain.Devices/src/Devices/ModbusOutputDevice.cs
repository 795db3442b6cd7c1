/*
 * Publishes channel values as Modbus holding registers, acting as a server over either a serial
 * RTU port or TCP. StartAsync builds the server from a ModbusOutputConfiguration, stores the
 * register layout (start address, data type, endianness, byte swap) and creates one multiplied
 * output channel per configured value. Flush then copies each channel's last value into
 * consecutive registers under the server's lock, using SetValue to encode each one. StopAsync
 * tears the server down and must run before Dispose, and GetDeviceInfo only works while a serial
 * server is running.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Handshake = System.IO.Ports.Handshake;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using FluentModbus;
using MoreLinq;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Utils.Common.Extensions;
using Utils.Logger;

namespace Privenex.Domain.Devices.Devices
{
    public class ModbusOutputDevice : ISerialDetectableOutputDevice
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ModbusOutputDevice));

        /// <summary>
        /// Non-null exactly while the device is started, because IsRunning and
        /// IsConnectedViaComPort are derived from it.
        /// </summary>
        private ModbusServer _modbusServer;
        /// <summary>
        /// Serial port name kept for GetDeviceInfo; it stays null for a TCP server.
        /// </summary>
        private string _portName;
        private int _startAddress;
        private ModbusDataType _dataType;
        private ModbusEndianness _endianness;
        private bool _isByteSwapped;

        public string Name => "Modbus Output";

        public string Description => Resources.Strings.ModbusOutput;

        public bool IsRunning => _modbusServer != null;

        public bool IsConnectedViaComPort => IsRunning && _modbusServer is ModbusRtuServer;

        public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

        public IReadOnlyCollection<IOutputChannel> Channels { get; private set; } = Array.Empty<IOutputChannel>();

        /// <summary>
        /// Accepted for the interface but has no effect on this device.
        /// </summary>
        public void SetVerboseLogging(bool isVerbose)
        {
        }

        public Task StartAsync(IOutputConfiguration configuration)
        {
            Log.Info("Starting ModbusOutputDevice...");
            if (!(configuration is ModbusOutputConfiguration cfg))
            {
                throw new ArgumentException("ModbusOutputConfiguration expected.");
            }
            // Each value needs its own factor, indexed the same way as the channels created below.
            if (cfg.ValueMultiplicationFactors.Length != cfg.ValueCount)
            {
                throw new ArgumentException("The number of multiplication factors is incorrect.");
            }
            if (IsRunning)
            {
                throw new InvalidOperationException("Modbus output is already running.");
            }

            switch (cfg.ConnectionOptions)
            {
                case SerialPortOptions serialPort:
                    // The device address is cast to byte and becomes the unit identifier the RTU
                    // server answers to.
                    var rtuServer = new ModbusRtuServer((byte) cfg.DeviceAddress)
                    {
                        BaudRate = serialPort.BaudRate,
                        Parity = serialPort.Parity.ConvertTo<Parity>(),
                        StopBits = serialPort.StopBits.ConvertTo<StopBits>(),
                        Handshake = serialPort.Handshake.ConvertTo<Handshake>()
                    };
                    // If Start throws, _modbusServer is never assigned, so the device stays
                    // stopped and the layout fields keep their previous values.
                    rtuServer.Start(serialPort.PortName);
                    _modbusServer = rtuServer;
                    break;

                case TcpServerOptions tcpSrv:
                    var tcpServer = new ModbusTcpServer();
                    // IPAddress.Any makes the server listen on every local interface at the
                    // configured port.
                    var endPoint = new IPEndPoint(IPAddress.Any, tcpSrv.PortNumber);
                    tcpServer.Start(endPoint);
                    _modbusServer = tcpServer;
                    break;

                default:
                    throw new NotSupportedException($"{cfg.ConnectionOptions} is of an unknown type.");
            }

            _startAddress = cfg.RegisterStartAddress;
            _dataType = cfg.DataType;
            _endianness = cfg.Endianness;
            _isByteSwapped = cfg.IsByteSwapped;

            var channels = new IOutputChannel[cfg.ValueCount];
            for (int i = 0; i < channels.Length; i++)
            {
                // Channels are named by their index ("0", "1", ...), and each one applies the
                // factor at that index.
                channels[i] = new MultipliedOutputChannel(i.ToString(), cfg.ValueMultiplicationFactors[i]);
            }
            Channels = channels;

            _portName = (cfg.ConnectionOptions as SerialPortOptions)?.PortName;

            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            Log.Info("Stopping ModbusOutputDevice...");
            if (!IsRunning || _modbusServer == null)
            {
                throw new InvalidOperationException("Modbus output is already stopped.");
            }

            // Clearing Channels and nulling the server lets the device be started again later with
            // a new configuration.
            Channels = Array.Empty<IOutputChannel>();
            _modbusServer.Stop();
            _modbusServer.Dispose();
            _modbusServer = null;
            _portName = null;

            return Task.CompletedTask;
        }

        public SerialDeviceInfo GetDeviceInfo()
        {
            if (!IsConnectedViaComPort)
            {
                throw new InvalidOperationException("Modbus output must be running and connected via a COM port.");
            }
            if (_portName == null)
            {
                throw new InvalidOperationException("Logic error - port name is not set.");
            }
            return new ComPortDeviceInfo(_portName, _portName);
        }

        public void Flush()
        {
            if (!IsRunning || _modbusServer == null)
            {
                return;
            }

            // Only channels up to this index are written; if it returns -1, Take(0) yields nothing
            // and no register changes.
            var lastEnabledChannelIndex = DigitalOutputDevice.GetLastEnabledChannelIndex(Channels);
            var values = Channels.Take(lastEnabledChannelIndex + 1).Select(o => o.LastValue);

            var registers = _modbusServer.GetHoldingRegisters();
            // Each value occupies a fixed number of 16-bit registers for the data type, laid out
            // back to back: with start 100 and Int32, three values go to 100-101, 102-103 and
            // 104-105.
            int address = _startAddress;

            // Holding the server's Lock while writing keeps requests handled by the server from
            // reading a partly written set of registers.
            lock (_modbusServer.Lock)
            {
                foreach (var value in values)
                {
                    switch (_dataType)
                    {
                        case ModbusDataType.Int16:
                            // The nullable cast keeps a missing value as null, while a fractional
                            // value loses its fraction when converted to an integer type, so 12.7
                            // becomes 12.
                            SetValue(registers, address, (short?) value);
                            address += 1;
                            break;
                        case ModbusDataType.UInt16:
                            SetValue(registers, address, (ushort?) value);
                            address += 1;
                            break;
                        case ModbusDataType.Int32:
                            SetValue(registers, address, (int?) value);
                            address += 2;
                            break;
                        case ModbusDataType.UInt32:
                            SetValue(registers, address, (uint?) value);
                            address += 2;
                            break;
                        case ModbusDataType.Int64:
                            SetValue(registers, address, (long?) value);
                            address += 4;
                            break;
                        case ModbusDataType.UInt64:
                            SetValue(registers, address, (ulong?) value);
                            address += 4;
                            break;
                        case ModbusDataType.Float32:
                            SetValue(registers, address, (float?) value);
                            address += 2;
                            break;
                        case ModbusDataType.Float64:
                            // Float64 passes the channel value without a cast, and it spans four
                            // registers.
                            SetValue(registers, address, value);
                            address += 4;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(_dataType));
                    }
                }
            }
        }

        /// <summary>
        /// Encodes one value into the register span at the given address in the configured word
        /// order, then optionally swaps the two bytes inside each register it covers. A null value
        /// leaves the registers untouched, but Flush still advances the address, so later values
        /// keep their positions.
        /// </summary>
        private void SetValue<T>(Span<short> registers, int address, T? value) where T : unmanaged
        {
            if (value == null)
            {
                return;
            }
            switch (_endianness)
            {
                case ModbusEndianness.LittleEndian:
                    registers.SetLittleEndian(address, value.Value);
                    break;
                case ModbusEndianness.BigEndian:
                    registers.SetBigEndian(address, value.Value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_endianness));
            }
            if (_isByteSwapped)
            {
                // Unsafe.SizeOf<T>() / 2 is the register count: a float is 4 bytes, so the
                // registers at address and address + 1 get their bytes swapped.
                ModbusByteSwap.SwapNeighboringBytes(registers.Slice(address, Unsafe.SizeOf<T>() / 2));
            }
        }

        public void Dispose()
        {
            // Dispose releases nothing itself; StopAsync must already have stopped and disposed
            // the server.
            if (IsRunning || _modbusServer != null)
            {
                throw new InvalidOperationException("Modbus output must be stopped before disposing.");
            }
        }
    }
}
