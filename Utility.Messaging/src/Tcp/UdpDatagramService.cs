using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Utility.Messaging.Common;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;

namespace Utility.Messaging.Tcp
{
    /// <summary>
    /// Simple datagram class for background tasks using UDP Datagrams.
    /// </summary>
    public sealed class UdpDatagramService : IDatagramService, IDisposable
    {
        /// <summary>
        /// Max size of payload data for UDP datagram.
        /// Technically this size could be larger implicitly allocate extra fragments for transmission over the network.
        /// </summary>
        public const int MaxSizeUDP = 65_536;

        /// <summary>
        /// Example: a 600-byte payload exceeds 508 and triggers the fragmentation warning in
        /// SendBytes, but is still sent.
        /// </summary>
        public const int TypicalMTUSize = 508; // Typical Ethernet MTU = 508 bytes for UDP data, -8 for UDP header.

        private readonly UdpClient _client;

        // UDP Datagram free running service, all methods run in the same thread (no threadpool resources allocations)
        // For optimization datagrams are serialized into small byte arrays instead of creating new MemoryStream.
        private readonly BinaryStringReader _reader = new BinaryStringReader(MaxSizeUDP);
        /// <summary>
        /// Both buffers are reused on every call, so a single instance must not send or receive
        /// text from several threads at once.
        /// </summary>
        private readonly BinaryStringWriter _writer = new BinaryStringWriter(MaxSizeUDP);

        private bool _isDisposed;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(UdpDatagramService));

        public UdpDatagramService(int localPort, string remoteHostname, int remotePort)
        {
            if (remoteHostname == null)
                throw new ArgumentNullException(nameof(remoteHostname));

            try
            {
                // Binding and connecting in one try lets a failed Connect release the bound port
                // before rethrowing.
                _client = new UdpClient(localPort);
                _client.Connect(remoteHostname, remotePort);
            }
            catch (SocketException ex)
            {
                _client?.Dispose();

                Log.Fatal($"Exception occurred while creating {nameof(UdpClient)}.", ex);
                throw;
            }
        }

        public UdpDatagramService(int localPort, IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
                throw new ArgumentNullException(nameof(remoteEndPoint));

            try
            {
                _client = new UdpClient(localPort);
                _client.Connect(remoteEndPoint);
            }
            catch (Exception ex)
            {
                _client?.Dispose();

                Log.Fatal($"Exception occurred while creating {nameof(UdpClient)}.", ex);
                throw;
            }
        }

        public void SendBinary(byte[] datagram, int length)
        {
            if (datagram == null)
                throw new ArgumentNullException(nameof(datagram));

            CheckNotDisposed();

            SendBytes(datagram, length);
        }

        public void SendText(string message, Encoding encoding, string delimiter)
        {
            CheckNotDisposed();

            _writer.WriteText(message, encoding, delimiter);
            SendBytes(_writer.Buffer, _writer.Length);
        }

        /// <summary>
        /// Send bytes without extra allocation copy.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        private void SendBytes(byte[] buffer, int length)
        {
            // A zero-length send returns without sending, so an empty text message produces no
            // datagram.
            if (length == 0)
                return;

            if (length > TypicalMTUSize)
                Log.Warn($"Datagram of {length}B is larger than typical available Ethernet payload of {TypicalMTUSize}. " +
                         "Therefore the datagram will likely be fragmented.");

            var sent = _client.Send(buffer, length);

            // A partial send is reported as an argument error so the caller sees an oversized
            // payload as bad input.
            if (sent != length)
                throw new ArgumentException($"Only {sent}B of the datagram sent. " +
                                            $"The data is too large: {length}B, max is {buffer.Length}B.");
        }

        public int ReceiveBinary(byte[] datagram)
        {
            CheckNotDisposed();

            // Blocks until a datagram arrives; a datagram larger than the supplied array makes the
            // socket throw.
            return _client.Client.Receive(datagram);
        }

        /// <returns>Received text string or null, if we got an empty datagram some reason. Accumulated Length is available for inspection with <code>Length</code> property. Throws <exception cref="EndOfStreamException"/> in case we didn't have enough data or the delimiter.</returns>
        public string ReceiveText(Encoding encoding, string delimiter)
        {
            CheckNotDisposed();

            // The received byte count becomes the reader length; a zero-byte datagram returns null
            // rather than an empty string.
            _reader.Length = _client.Client.Receive(_reader.Buffer);

            if (_reader.Length == 0)
                return null;

            return _reader.ReadText(encoding, delimiter);
        }

        private void CheckNotDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(UdpDatagramService));
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            SerializerHelper.DisposeIoObjectSafely(_client, Log);

            _isDisposed = true;
        }
    }
}
