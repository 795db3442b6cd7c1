// Stand-in for FluentModbus, which no registry here serves: Modbus TCP and RTU servers answering reads of holding and input registers (function codes 3 and 4).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace FluentModbus
{
    /// <summary>
    /// Holds 65536 holding and 65536 input registers, stored as the bytes sent on the wire.
    /// Writers lock <see cref="Lock"/> while they change several registers.
    /// </summary>
    public abstract class ModbusServer : IDisposable
    {
        private const int RegisterCount = 0x10000;
        private readonly byte[] _holdingRegisters = new byte[RegisterCount * 2];
        private readonly byte[] _inputRegisters = new byte[RegisterCount * 2];

        public object Lock { get; } = new object();

        public Span<short> GetHoldingRegisters() => MemoryMarshal.Cast<byte, short>(_holdingRegisters.AsSpan());

        public Span<short> GetInputRegisters() => MemoryMarshal.Cast<byte, short>(_inputRegisters.AsSpan());

        /// <summary>Answers one request PDU; unsupported requests get a Modbus exception response.</summary>
        protected byte[] ProcessPdu(byte[] pdu)
        {
            var functionCode = pdu.Length > 0 ? pdu[0] : (byte)0;
            // Any function other than 3 or 4 gets exception code 1 in this stub. The FluentModbus
            // server also serves coil and discrete-input reads and register writes such as
            // function codes 6 and 16.
            if (functionCode != ModbusFrame.ReadHoldingRegisters && functionCode != ModbusFrame.ReadInputRegisters)
                return new[] { (byte)(functionCode | 0x80), (byte)0x01 };
            if (pdu.Length != 5)
                return new[] { (byte)(functionCode | 0x80), (byte)0x03 };

            var start = (pdu[1] << 8) | pdu[2];
            var quantity = (pdu[3] << 8) | pdu[4];
            if (quantity < 1 || quantity > 125)
                return new[] { (byte)(functionCode | 0x80), (byte)0x03 };
            if (start + quantity > RegisterCount)
                return new[] { (byte)(functionCode | 0x80), (byte)0x02 };

            var registers = functionCode == ModbusFrame.ReadHoldingRegisters ? _holdingRegisters : _inputRegisters;
            var response = new byte[2 + quantity * 2];
            response[0] = functionCode;
            response[1] = (byte)(quantity * 2);
            lock (Lock)
                Array.Copy(registers, start * 2, response, 2, quantity * 2);
            return response;
        }

        public abstract void Stop();

        public void Dispose() => Stop();
    }

    public class ModbusTcpServer : ModbusServer
    {
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public void Start(IPEndPoint localEndpoint)
        {
            _listener = new TcpListener(localEndpoint);
            _listener.Start();
            _ = AcceptAsync(_listener);
        }

        private async Task AcceptAsync(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                    lock (_clients)
                    {
                        if (_listener != listener)
                        {
                            client.Dispose();
                            return;
                        }
                        _clients.Add(client);
                    }
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using var stream = client.GetStream();
                while (true)
                {
                    var header = ModbusFrame.ReadExactly(stream, 7);
                    var length = (header[4] << 8) | header[5];
                    if (length < 2)
                        break;
                    var response = ProcessPdu(ModbusFrame.ReadExactly(stream, length - 1));
                    var frame = new byte[7 + response.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((response.Length + 1) >> 8);
                    frame[5] = (byte)(response.Length + 1);
                    frame[6] = header[6];
                    response.CopyTo(frame, 7);
                    stream.Write(frame);
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException)
            {
                // the client left or the server was stopped
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Dispose();
            }
        }

        public override void Stop()
        {
            lock (_clients)
            {
                _listener?.Stop();
                _listener = null;
                foreach (var client in _clients)
                    client.Dispose();
                _clients.Clear();
            }
        }
    }

    public class ModbusRtuServer : ModbusServer
    {
        private readonly byte _unitIdentifier;
        private SerialPort _port;

        public ModbusRtuServer(byte unitIdentifier) => _unitIdentifier = unitIdentifier;

        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.Even;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Handshake Handshake { get; set; } = Handshake.None;

        public void Start(string port)
        {
            _port = new SerialPort(port, BaudRate, Parity, 8, StopBits) { Handshake = Handshake };
            _port.Open();
            var stream = _port.BaseStream;
            _ = Task.Run(() => Serve(stream));
        }

        /// <summary>
        /// Reads requests of 8 bytes (unit, function, address, quantity, CRC); a frame for another
        /// unit or with a wrong CRC is dropped.
        /// </summary>
        private void Serve(Stream stream)
        {
            try
            {
                while (true)
                {
                    // Only fixed 8-byte read requests are taken here. The FluentModbus RTU server
                    // also accepts the longer write requests.
                    var request = ModbusFrame.ReadExactly(stream, 8);
                    var crc = ModbusFrame.Crc(request.AsSpan(0, 6));
                    if (request[0] != _unitIdentifier || request[6] != (byte)crc || request[7] != (byte)(crc >> 8))
                        continue;

                    var response = ProcessPdu(request.AsSpan(1, 5).ToArray());
                    var frame = new byte[response.Length + 3];
                    frame[0] = _unitIdentifier;
                    response.CopyTo(frame, 1);
                    crc = ModbusFrame.Crc(frame.AsSpan(0, frame.Length - 2));
                    frame[^2] = (byte)crc;
                    frame[^1] = (byte)(crc >> 8);
                    stream.Write(frame);
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException or OperationCanceledException)
            {
                // the port was closed
            }
        }

        public override void Stop()
        {
            _port?.Dispose();
            _port = null;
        }
    }

    public static class SpanExtensions
    {
        /// <summary>Writes the value into the registers from <paramref name="address"/> on, least significant byte first.</summary>
        public static void SetLittleEndian<T>(this Span<short> buffer, int address, T value) where T : unmanaged =>
            Set(buffer, address, value, !BitConverter.IsLittleEndian);

        /// <summary>Writes the value into the registers from <paramref name="address"/> on, most significant byte first.</summary>
        public static void SetBigEndian<T>(this Span<short> buffer, int address, T value) where T : unmanaged =>
            Set(buffer, address, value, BitConverter.IsLittleEndian);

        private static void Set<T>(Span<short> buffer, int address, T value, bool reverse) where T : unmanaged
        {
            var target = MemoryMarshal.AsBytes(buffer).Slice(address * 2, Unsafe.SizeOf<T>());
            MemoryMarshal.Write(target, in value);
            if (reverse)
                target.Reverse();
        }
    }
}
