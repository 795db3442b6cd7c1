// Stand-in for FluentModbus, which no registry here serves: Modbus TCP and RTU framing for reading holding and input registers (function codes 3 and 4), client and server.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FluentModbus
{
    public enum ModbusEndianness
    {
        LittleEndian,
        BigEndian
    }

    public class ModbusException : Exception
    {
        public ModbusException(byte exceptionCode, string message) : base(message) => ExceptionCode = exceptionCode;

        public byte ExceptionCode { get; }
    }

    internal static class ModbusFrame
    {
        public const byte ReadHoldingRegisters = 0x03;
        public const byte ReadInputRegisters = 0x04;
        public const int ReadTimeoutMs = 1000;

        /// <summary>CRC-16 of Modbus RTU (polynomial 0xA001, initial 0xFFFF), sent low byte first.</summary>
        public static ushort Crc(ReadOnlySpan<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    throw new EndOfStreamException("The Modbus peer closed the connection.");
                offset += read;
            }
            return buffer;
        }
    }

    /// <summary>
    /// Reads registers as values of T. Multi-register values are taken in the byte order chosen
    /// at Connect; the raw frame bytes are register contents as sent on the wire.
    /// </summary>
    public abstract class ModbusClient
    {
        protected bool SwapBytes { get; private set; }

        protected void SetEndianness(ModbusEndianness endianness) =>
            SwapBytes = BitConverter.IsLittleEndian == (endianness == ModbusEndianness.BigEndian);

        /// <summary>Sends one request PDU to the unit and returns the response PDU.</summary>
        protected abstract byte[] TransceivePdu(byte unitIdentifier, byte[] pdu);

        public Span<T> ReadHoldingRegisters<T>(int unitIdentifier, int startingAddress, int count) where T : unmanaged =>
            ReadRegisters<T>(ModbusFrame.ReadHoldingRegisters, unitIdentifier, startingAddress, count);

        public Span<T> ReadInputRegisters<T>(int unitIdentifier, int startingAddress, int count) where T : unmanaged =>
            ReadRegisters<T>(ModbusFrame.ReadInputRegisters, unitIdentifier, startingAddress, count);

        /// <summary>
        /// Only function codes 3 and 4 are built in this stub. The FluentModbus client also reads
        /// coils and discrete inputs and writes single and multiple registers, and those calls are
        /// absent here.
        /// </summary>
        private Span<T> ReadRegisters<T>(byte functionCode, int unitIdentifier, int startingAddress, int count) where T : unmanaged
        {
            var size = Unsafe.SizeOf<T>();
            var quantity = count * size / 2;
            var pdu = new[] { functionCode, (byte)(startingAddress >> 8), (byte)startingAddress, (byte)(quantity >> 8), (byte)quantity };
            var response = TransceivePdu((byte)unitIdentifier, pdu);

            if (response.Length >= 2 && response[0] == (functionCode | 0x80))
                throw new ModbusException(response[1], $"The Modbus server answered with exception code {response[1]}.");
            if (response.Length != 2 + quantity * 2 || response[0] != functionCode || response[1] != quantity * 2)
                throw new ModbusException(0, "The Modbus server sent a malformed response.");

            var data = response.AsSpan(2).ToArray();
            if (SwapBytes && size > 1)
            {
                for (var offset = 0; offset < data.Length; offset += size)
                    data.AsSpan(offset, size).Reverse();
            }
            return MemoryMarshal.Cast<byte, T>(data.AsSpan());
        }
    }

    public class ModbusTcpClient : ModbusClient, IDisposable
    {
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private ushort _transactionId;

        public void Connect(IPEndPoint remoteEndpoint, ModbusEndianness endianness)
        {
            SetEndianness(endianness);
            _tcpClient = new TcpClient();
            _tcpClient.Connect(remoteEndpoint);
            _stream = _tcpClient.GetStream();
            // The read timeout is fixed at 1000 ms here, and no write timeout is set. The
            // FluentModbus clients expose read and write timeouts as settable properties.
            _stream.ReadTimeout = ModbusFrame.ReadTimeoutMs;
        }

        protected override byte[] TransceivePdu(byte unitIdentifier, byte[] pdu)
        {
            if (_stream == null)
                throw new InvalidOperationException("The Modbus TCP client is not connected.");

            var id = ++_transactionId;
            var length = pdu.Length + 1;
            var frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = unitIdentifier;
            pdu.CopyTo(frame, 7);
            _stream.Write(frame);

            var header = ModbusFrame.ReadExactly(_stream, 7);
            var responseId = (header[0] << 8) | header[1];
            var responseLength = (header[4] << 8) | header[5];
            if (responseId != id || header[2] != 0 || header[3] != 0 || responseLength < 2)
                throw new ModbusException(0, "The Modbus server sent a malformed response header.");
            return ModbusFrame.ReadExactly(_stream, responseLength - 1);
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _tcpClient?.Dispose();
            _stream = null;
        }
    }

    public class ModbusRtuClient : ModbusClient, IDisposable
    {
        private SerialPort _port;

        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.Even;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Handshake Handshake { get; set; } = Handshake.None;

        public void Connect(string port, ModbusEndianness endianness)
        {
            SetEndianness(endianness);
            _port = new SerialPort(port, BaudRate, Parity, 8, StopBits) { Handshake = Handshake, ReadTimeout = ModbusFrame.ReadTimeoutMs };
            _port.Open();
        }

        protected override byte[] TransceivePdu(byte unitIdentifier, byte[] pdu)
        {
            if (_port == null)
                throw new InvalidOperationException("The Modbus RTU client is not connected.");

            _port.DiscardInBuffer();
            var frame = new byte[pdu.Length + 3];
            frame[0] = unitIdentifier;
            pdu.CopyTo(frame, 1);
            var crc = ModbusFrame.Crc(frame.AsSpan(0, frame.Length - 2));
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);
            _port.Write(frame, 0, frame.Length);

            var stream = _port.BaseStream;
            var head = ModbusFrame.ReadExactly(stream, 3);
            var restLength = (head[1] & 0x80) != 0 ? 2 : head[2] + 2;
            var response = new byte[3 + restLength];
            head.CopyTo(response, 0);
            ModbusFrame.ReadExactly(stream, restLength).CopyTo(response, 3);

            var expected = ModbusFrame.Crc(response.AsSpan(0, response.Length - 2));
            if (head[0] != unitIdentifier || response[^2] != (byte)expected || response[^1] != (byte)(expected >> 8))
                throw new ModbusException(0, "The Modbus RTU response failed its unit or CRC check.");
            return response.AsSpan(1, response.Length - 3).ToArray();
        }

        public void Dispose()
        {
            _port?.Dispose();
            _port = null;
        }
    }
}
