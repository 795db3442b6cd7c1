/*
 * Reads a block of Modbus holding or input registers from one device, over RTU on a serial port or
 * over TCP, and exposes the values, scaled, as input channels. StartAsync validates the
 * configuration, connects a client, copies the read parameters into fields and creates one channel
 * per value if the count has changed. ReadChannels works only while running: it reads the
 * configured data type from the start address, can swap bytes in each 16-bit word, multiplies each
 * value by its factor and stores it in the matching channel. StopAsync resets the channel values
 * and disposes the client, and Dispose requires a stop first.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Handshake = System.IO.Ports.Handshake;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices.Channels;
using FluentModbus;
using MoreLinq;
using Utils.Common.Extensions;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Utils.Logger;
using InputChannel = Privenex.Domain.Devices.Devices.Channels.InputChannel;

namespace Privenex.Domain.Devices.Devices;

public class ModbusInputDevice : IInputDevice
{
    /// <summary>
    /// Empty until the first start; the array is kept across restarts when the value count does not
    /// change.
    /// </summary>
    private InputChannel[] _channels = Array.Empty<InputChannel>();
    /// <summary>
    /// The running state depends only on this client being non-null.
    /// </summary>
    private ModbusClient _modbusClient;
    private int _deviceId;
    private int _startAddress;
    /// <summary>
    /// One factor per value, indexed by channel position.
    /// </summary>
    private double[] _factors;
    private ModbusDataType _dataType;
    private ModbusRegisterType _registerType;
    private bool _isByteSwapped;
    private static readonly ILogger Log = LogManager.GetLogger(typeof(ModbusInputDevice));

    public string Name => "Modbus Input";

    public bool IsRunning => _modbusClient is not null;

    public IReadOnlyCollection<IInputChannel> Channels => _channels;

    public bool IsAnalog => false;

    public event EventHandler<DeviceNotificationEventArgs> NotificationOccurred;

    public void SetVerboseLogging(bool isVerbose)
    {
        // Modbus doesn't have raw messages logging
    }

    public Task StartAsync(IInputConfiguration configuration)
    {
        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        Log.Info("Starting ModbusInputDevice...");
        if (configuration is not ModbusInputConfiguration modbusInputConfiguration)
        {
            throw new ArgumentException("ModbusInputConfiguration expected.");
        }

        // This check keeps _factors[id] in range for each of the values that ReadChannels scales.
        if (modbusInputConfiguration.ValueMultiplicationFactors.Length != modbusInputConfiguration.ValueCount)
        {
            throw new ArgumentException("The number of multiplication factors is incorrect.");
        }

        // This is checked after validation, so an invalid configuration throws ArgumentException
        // even while the device runs.
        if (IsRunning)
        {
            throw new InvalidOperationException("Modbus input is already running.");
        }

        switch (modbusInputConfiguration.ConnectionOptions)
        {
            case SerialPortOptions serialOptions:
                // The serial settings are converted to the System.IO.Ports enums, and Connect
                // receives the configured endianness.
                var rtuClient = new ModbusRtuClient
                {
                    BaudRate = serialOptions.BaudRate,
                    Parity = serialOptions.Parity.ConvertTo<Parity>(),
                    StopBits = serialOptions.StopBits.ConvertTo<StopBits>(),
                    Handshake = serialOptions.Handshake.ConvertTo<Handshake>()
                };
                rtuClient.Connect(serialOptions.PortName, modbusInputConfiguration.Endianness);
                _modbusClient = rtuClient;
                break;
            case TcpClientOptions tcpClientOptions:
                var tcpClient = new ModbusTcpClient();
                // IPAddress.Parse does not resolve names, so HostName must be a literal IP
                // address, or FormatException is thrown.
                var endpoint = new IPEndPoint(IPAddress.Parse(tcpClientOptions.HostName),
                    tcpClientOptions.PortNumber);
                tcpClient.Connect(endpoint, modbusInputConfiguration.Endianness);
                _modbusClient = tcpClient;
                break;
            default:
                throw new NotSupportedException($"{modbusInputConfiguration.ConnectionOptions} is of an unknown type.");
        }

        // These fields are set only after Connect succeeds; if it throws, _modbusClient stays null
        // and the previous settings remain.
        _deviceId = modbusInputConfiguration.DeviceAddress;
        _startAddress = modbusInputConfiguration.RegisterStartAddress;
        _factors = modbusInputConfiguration.ValueMultiplicationFactors;
        _dataType = modbusInputConfiguration.DataType;
        _registerType = modbusInputConfiguration.RegisterType;
        _isByteSwapped = modbusInputConfiguration.IsByteSwapped;

        // With the same count, the existing channel objects survive a restart; a different count
        // replaces all of them with channels named "0" to n-1.
        if (_channels.Length != modbusInputConfiguration.ValueCount)
        {
            _channels = new InputChannel[modbusInputConfiguration.ValueCount];
            for (var i = 0; i < _channels.Length; i++)
            {
                _channels[i] = new InputChannel(i.ToString());
            }
        }

        // The work is synchronous, so a completed task is returned.
        return Task.FromResult(0);
    }

    public Task StopAsync()
    {
        Log.Info($"Stopping ModbusInputDevice...");
        if (!IsRunning)
        {
            throw new InvalidOperationException("Modbus input is already stopped.");
        }

        // Reset values because the values are now in undefined state
        Channels.ForEach(ch => ch.ResetValue());

        if (_modbusClient is IDisposable disposable)
        {
            // The client is disposed only if it implements IDisposable.
            disposable.Dispose();
        }

        _modbusClient = null;

        return Task.FromResult(0);
    }

    public void ReadChannels()
    {
        if (!IsRunning || _modbusClient is null)
        {
            throw new InvalidOperationException("Modbus input must be running to read channels.");
        }

        // ReadRegisters runs at once, and the Select that scales each value runs in the loop
        // below. For example, Int16 raw -5 with a factor of 0.1 gives -0.5.
        var values = _dataType switch
        {
            ModbusDataType.Int16 => ReadRegisters<short>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.UInt16 => ReadRegisters<ushort>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.Int32 => ReadRegisters<int>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.UInt32 => ReadRegisters<uint>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.Int64 => ReadRegisters<long>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.UInt64 => ReadRegisters<ulong>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.Float32 => ReadRegisters<float>(_modbusClient).Select((item, id) => item * _factors[id]),
            ModbusDataType.Float64 => ReadRegisters<double>(_modbusClient).Select((item, id) => item * _factors[id]),
            _ => throw new ArgumentOutOfRangeException(nameof(_dataType)),
        };

        // Values map to channels by position, in read order.
        var id = 0;
        foreach (var value in values)
        {
            _channels[id].LastValue = value;
            id += 1;
        }
    }


    private T[] ReadRegisters<T>(ModbusClient modbusClient) where T : unmanaged
    {
        // _channels.Length is passed as the count, and ToArray gives an array that the swap below
        // changes in place and that is then returned.
        var values = _registerType switch
        {
            ModbusRegisterType.Holding => modbusClient
                .ReadHoldingRegisters<T>(_deviceId, _startAddress, _channels.Length).ToArray(),
            ModbusRegisterType.Input => modbusClient
                .ReadInputRegisters<T>(_deviceId, _startAddress, _channels.Length).ToArray(),
            _ => throw new ArgumentOutOfRangeException(nameof(_registerType))
        };

        // Each 16-bit register has its two bytes exchanged; for example, 0x1234 becomes 0x3412.
        if (_isByteSwapped)
        {
            ModbusByteSwap.SwapNeighboringBytes(values.AsSpan());
        }

        return values;
    }

    public void Dispose()
    {
        // Nothing is released here; StopAsync has already disposed the client.
        if (IsRunning)
        {
            throw new InvalidOperationException("Modbus input must be stopped before disposing.");
        }
    }
}
