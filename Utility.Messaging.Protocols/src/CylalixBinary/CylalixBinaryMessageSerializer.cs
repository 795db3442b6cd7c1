/*
 * Reads and writes Cylalix binary frames over a stream. Reading takes two bytes and asks the
 * message factory whether they start a known frame and how long it is. It then reads the remaining
 * bytes into a reused buffer and parses them; unknown pairs are logged and dropped. Writing lets
 * each ICylalixBinaryMessage encode itself into a reused buffer, sends nothing for StatusData and
 * rejects other types. The async paths take the base class read and write locks, and disposing the
 * serializer disposes the stream.
 */
using System;
using System.Buffers;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    public class CylalixBinaryMessageSerializer : BinaryMessageSerializerBase, IMessageSerializerAsync
    {
        private readonly Stream _stream;

        /// <summary>
        /// Each buffer holds one frame of at most MaxMessageLengthBytes and is reused across calls.
        /// A parsed message is built from the read buffer before the next read overwrites it.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[CylalixBinaryMessageFactory.MaxMessageLengthBytes];
        private readonly byte[] _writeBuffer = new byte[CylalixBinaryMessageFactory.MaxMessageLengthBytes];

        internal CylalixBinaryMessageSerializer(CylalixBinaryConfiguration config, Stream stream)
            : base(config)
        {
            _stream = stream;
        }

        [Pure]
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            // Registers the three message types under fixed names; CylalixBinaryConfiguration
            // exposes this resolver.
            var result = new MessageTypeResolver(false);
            result.AddMessageType(typeof(CylalixBinaryStartTransmission), "cylalixBinaryStartMeasuring");
            result.AddMessageType(typeof(CylalixBinaryStopTransmission), "cylalixBinaryStopMeasuring");
            result.AddMessageType(typeof(CylalixBinaryRealTimeValuesNotification), "cylalixBinaryRealTimeValuesNotification");

            return result;
        }

        public override void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            if (eventSubscriber == null)
                throw new ArgumentNullException(nameof(eventSubscriber));

            // Only real-time value notifications are resubscribed as server events.
            eventSubscriber.ReSubscribeServerEvent<CylalixBinaryRealTimeValuesNotification>();
        }

        public async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();

            using (var readUnLocker = ReadLock.TryAcquireWithUnLocker())
            {
                // TryAcquireWithUnLocker returns null when another read holds the lock, so a
                // second concurrent ReadAsync throws instead of waiting.
                if (readUnLocker == null)
                    throw new InvalidOperationException("Data is already being read.");

                // Loops until a known header arrives. An unknown pair is skipped as a whole and
                // the next two bytes are read, so resynchronisation moves in steps of two bytes.
                while (true)
                {
                    await _stream.ReadExactlyAsync(_readBuffer, 0, 2).ConfigureAwait(false);
                    var b0 = _readBuffer[0];
                    var b1 = _readBuffer[1];

                    var msgType = CylalixBinaryMessageFactory.ParseHeader(b0, b1, out var msgLen);

                    if (msgType != null)
                    {
                        // The header bytes already sit at indexes 0 and 1, so only msgLen - 2 more
                        // bytes are read behind them; for a 17-byte value frame that is 15.
                        await _stream.ReadExactlyAsync(_readBuffer, 2, msgLen - 2).ConfigureAwait(false);
                        var msg = CylalixBinaryMessageFactory.ParseMessage(msgType.Value, _readBuffer.AsSpan(0, msgLen));
                        return new SerializationMessage(null, msg);
                    }
                    else
                    {
                        Log?.Debug(
                            $"Received bytes {b0:X2} {b1:X2} are unknown by this protocol.");
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous twin of ReadAsync with the same header loop; it takes no lock itself.
        /// </summary>
        protected override SerializationMessage ReadInternal()
        {
            while (true)
            {
                _stream.ReadExactly(_readBuffer, 0, 2);
                var b0 = _readBuffer[0];
                var b1 = _readBuffer[1];

                var msgType = CylalixBinaryMessageFactory.ParseHeader(b0, b1, out var msgLen);

                if (msgType != null)
                {
                    _stream.ReadExactly(_readBuffer, 2, msgLen - 2);
                    var msg = CylalixBinaryMessageFactory.ParseMessage(msgType.Value, _readBuffer.AsSpan(0, msgLen));
                    return new SerializationMessage(null, msg);
                }
                else
                {
                    Log?.Debug(
                        $"Received bytes {b0:X2} {b1:X2} are unknown by this protocol.");
                }
            }
        }

        public async Task WriteAsync(SerializationMessage message)
        {
            CheckNotDisposed();

            using (await WriteLock.LockAsync().ConfigureAwait(false))
            {
                var numberOfBytes = WriteMessageToBuffer(message.Object, _writeBuffer);

                // A zero length means nothing is sent, which is the case for StatusData.
                if (numberOfBytes > 0)
                {
                    Log?.Debug($"Sending binary data: {BitConverter.ToString(_writeBuffer, 0, numberOfBytes)}");
                    await _stream.WriteAsync(_writeBuffer, 0, numberOfBytes).ConfigureAwait(false);
                    // Flushes so the frame is pushed out of any stream buffer right after it is
                    // written.
                    await _stream.FlushAsync().ConfigureAwait(false);
                }
            }
        }

        protected override void WriteInternal(SerializationMessage message)
        {
            var numberOfBytes = WriteMessageToBuffer(message.Object, _writeBuffer);

            if (numberOfBytes > 0)
            {
                Log?.Debug($"Sending binary data: {BitConverter.ToString(_writeBuffer, 0, numberOfBytes)}");
                _stream.Write(_writeBuffer, 0, numberOfBytes);
                _stream.Flush();
            }
        }

        [Pure]
        private static int WriteMessageToBuffer(object msg, Span<byte> buffer)
        {

            // Messages encode themselves. StatusData maps to zero bytes, and any other type is
            // reported as UnsupportedMessageType.
            var binMsg = msg as ICylalixBinaryMessage;
            if (binMsg != null)
            {
                return binMsg.WriteMessageTo(buffer);
            }
            if (msg is StatusData)
            {
                return 0;
            }

            throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType, $"Received message type '{msg.GetType().Name}' is not supported.");
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early on a second call, so the stream is disposed only once.
            if (IsDisposed)
                return;

            if (disposing)
            {
                SerializerHelper.DisposeIoObjectSafely(_stream, Log);
            }

            base.Dispose(disposing);
        }
    }
}
