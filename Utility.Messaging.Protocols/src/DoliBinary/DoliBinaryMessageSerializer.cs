using System;
using System.IO;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utils.Logger;

namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// This serializer sends/receives the Doli binary protocol used to communicate with Doli device over a serial port.
    /// </summary>
    public class DoliBinaryMessageSerializer : BinaryMessageSerializerBase, IMessageSerializerAsync
    {
        #region Variables

        /// <summary>
        /// This cast is valid because the only constructor takes a DoliBinaryConfiguration.
        /// </summary>
        public DoliBinaryConfiguration ConcreteConfig => (DoliBinaryConfiguration) Config;

        private readonly Stream _stream;
        private readonly DoliBinaryCachedEncoder _cachedEncoder;

        // Read buffer - we first need to detect which message we are receiving, so we can't use stream directly (since we cannot say how many bytes are needed until we know what kind of message it is.)
        private readonly byte[] _readBuffer = new byte[DoliBinaryCachedEncoder.MaxMessageByteSize];
        /// <summary>
        /// One shared write buffer is used, so writes must not overlap. WriteAsync holds WriteLock
        /// while it fills and sends the buffer.
        /// </summary>
        private readonly byte[] _writeBuffer = new byte[DoliBinaryCachedEncoder.MaxMessageByteSize];

        #endregion
        #region Construction

        /// <summary>
        /// Creates a new serializer instance.
        /// </summary>
        /// <param name="config">Serializer configuration.</param>
        /// <param name="stream">Stream over which the messages will be passed.</param>
        internal DoliBinaryMessageSerializer(DoliBinaryConfiguration config, Stream stream)
            : base(config)
        {
            _stream = stream;
            _cachedEncoder = new DoliBinaryCachedEncoder(config.EncoderType);
        }

        internal static IMessageTypeResolver CreateMessageResolver()
        {
            // This message resolver is used for DoliBinaryMessageSerializer, which handles these messages internally using its own Encode/Decode functions.
            // Still we need to return some message resolver, that is capable of resolving messages for this serializer. This resolver handles these cases.

            var resolver = new MessageTypeResolver(false);

            // The key is the one-character string of the command byte, the same byte that
            // WriteDataToBuffer sends.
            resolver.AddMessageType(typeof(DoliBinaryStartMeasuring), ((char) DoliBinaryOneByteMessageName.StartMeasuring0).ToString());
            resolver.AddMessageType(typeof(DoliBinaryStopMeasuring), ((char)DoliBinaryOneByteMessageName.StopMeasuring0).ToString());
            return resolver;
        }

        /// <inheritdoc />
        public override void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            if (eventSubscriber == null) throw new ArgumentNullException(nameof(eventSubscriber));

            // Subscribe both events types that can be received (serializer will not use them much, though)
            eventSubscriber.ReSubscribeServerEvent<DoliBinaryRealTimeValuesNotification>();
            eventSubscriber.ReSubscribeServerEvent<DoliBinaryComputedValuesNotification>();
        }

        #endregion
        #region Reading

        public async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();

            // Only one reader at a time is allowed, because the read buffer is shared. A second
            // concurrent call fails at once instead of waiting.
            using (var locker = ReadLock.TryAcquireWithUnLocker())
            {
                if (locker == null) throw new InvalidOperationException("Data is already being read.");

                SerializationMessage deserialized;
                do
                {
                    // A read of zero bytes means the stream has ended, and null is returned to the
                    // caller instead of a message.
                    if (await _stream.ReadAsync(_readBuffer, 0, 1).ConfigureAwait(false) <= 0)
                        return null;

                    var oneByte = _readBuffer[0];
                    Log?.Debug($"Received byte: {oneByte:X2}");
                    // Bytes that do not form a message are dropped and reading continues, so this
                    // call returns only with a start or stop message or at the end of the stream.
                    deserialized = ProcessOneByte(oneByte);
                } while (deserialized == null);

                return deserialized;
            }
        }

        protected override SerializationMessage ReadInternal()
        {
            // Sync read: still reads byte by byte
            int readByte;
            SerializationMessage deserialized;
            do
            {
                // ReadByte returns -1 at the end of the stream.
                readByte = _stream.ReadByte();
                if (readByte < 0)
                    return null;

                Log?.Debug($"Received binary data: {readByte:X2}");
                deserialized = ProcessOneByte((byte)readByte);
            } while (deserialized == null);

            return deserialized;
        }

        /// <summary>
        /// Each incoming message is a single byte. Heartbeats and unknown bytes give null, so the
        /// read loops go on to the next byte.
        /// </summary>
        private static SerializationMessage ProcessOneByte(byte oneByte)
        {
            // Bytes up to the max used byte carry no message
            if (oneByte <= DoliBinaryCachedEncoder.MaxUsedByte)
                return null;

            // Switch to correct branch
            var messageName = (DoliBinaryOneByteMessageName) oneByte;
            switch (messageName)
            {
                case DoliBinaryOneByteMessageName.StartMeasuring0:
                case DoliBinaryOneByteMessageName.StartMeasuring1:
                    return new SerializationMessage(null, new DoliBinaryStartMeasuring());
                case DoliBinaryOneByteMessageName.StopMeasuring0:
                case DoliBinaryOneByteMessageName.StopMeasuring1:
                    return new SerializationMessage(null, new DoliBinaryStopMeasuring());
                case DoliBinaryOneByteMessageName.HeartBeat0:
                case DoliBinaryOneByteMessageName.HeartBeat1:
                    // This is sent by the device... ignore it (don't send it to client).
                    return null;
                default:
                    // No message coming
                    return null;
            }
        }

        #endregion
        #region Writing

        public async Task WriteAsync(SerializationMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            CheckNotDisposed();

            using (await WriteLock.LockAsync().ConfigureAwait(false))
            {
                // A zero length, which StatusData gives, means there is nothing to send, so the
                // stream is not touched.
                var byteLength = WriteDataToBuffer(message);
                if (byteLength > 0)
                {
                    Log?.Debug($"Sending binary data: {BitConverter.ToString(_writeBuffer, 0, byteLength)}");
                    await _stream.WriteAsync(_writeBuffer, 0, byteLength).ConfigureAwait(false);
                    // The stream is flushed after each message so that the device receives the
                    // command without delay.
                    await _stream.FlushAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// This synchronous path takes no lock here, so any serialization against WriteAsync has to
        /// come from the caller.
        /// </summary>
        protected override void WriteInternal(SerializationMessage message)
        {
            var byteLength = WriteDataToBuffer(message);
            if (byteLength > 0)
            {
                Log?.Debug($"Sending binary data: {BitConverter.ToString(_writeBuffer, 0, byteLength)}");
                _stream.Write(_writeBuffer, 0, byteLength);
                _stream.Flush();
            }
        }

        private int WriteDataToBuffer(SerializationMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            switch (message.Object)
            {
                case DoliBinaryStartMeasuring _:
                    _writeBuffer[0] = (byte) DoliBinaryOneByteMessageName.StartMeasuring0;
                    return 1;
                case DoliBinaryStopMeasuring _:
                    _writeBuffer[0] = (byte) DoliBinaryOneByteMessageName.StopMeasuring0;
                    return 1;
                case DoliBinaryValues values:
                    // With OnlyDiffValues, the encoder compares against the last values it
                    // encoded, so a packet that is built but not sent would throw later diffs out
                    // of step.
                    return _cachedEncoder.Encode(values.ValuesToArray(), ConcreteConfig.MultipliersToArray(), _writeBuffer);
                case StatusData _:
                    // This can be sent back for request - just ignore it!
                    return 0;
                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType, "Received message type '" + message.Object.GetType().Name + "' is not supported.");
            }
        }

        #endregion
        #region Destruction

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Dispose only when disposing and not disposed yet
            if (IsDisposed) return;

            // The stream is released only when disposing. A finalizer call must not touch other
            // managed objects.
            if (disposing)
            {
                // Free all owned IO objects
                SerializerHelper.DisposeIoObjectSafely(_stream, Log);
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
