/*
 * Sends and receives each message as exactly one BSON document per datagram through a datagram
 * service. A receive fills a fixed 64 KiB buffer, parses one token, rejects trailing bytes and
 * converts the token with the shared JSON helper. A send serializes into a separate fixed buffer
 * and passes on only the bytes written. The serializer disposes the datagram service along with
 * itself.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.JsonApi
{
    public class BsonMessageDatagramSerializer : BinaryMessageSerializerBase
    {
        private readonly IDatagramService _datagramService;
        private IReadOnlyMessageTypeResolver MessageResolver => Config.MessageResolver;

        /// <summary>
        /// The write buffer is wrapped in a non-expandable MemoryStream, so a message whose BSON
        /// form exceeds 65536 bytes makes the write throw instead of growing the buffer.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[65536];
        private readonly byte[] _writeBuffer = new byte[65536];

        internal BsonMessageDatagramSerializer(IDatagramService datagramService, BinaryJsonConfiguration config) :
            base(config)
        {
            _datagramService = datagramService;
        }

        protected override SerializationMessage ReadInternal()
        {
            int receivedSize = _datagramService.ReceiveBinary(_readBuffer);
            // An empty datagram is treated as no message and returns null, not as a format error.
            if (receivedSize == 0) return null;
            Log?.Debug("Received binary datagram: " + BitConverter.ToString(_readBuffer, 0, receivedSize));
            JToken token;
            try
            {
                using (MemoryStream datagramStream = new MemoryStream(_readBuffer, 0, receivedSize))
                using (BsonReader bsonReader = new BsonReader(datagramStream))
                {
                    // The reader must be advanced once before JToken.ReadFrom can start on the
                    // first token; if there is nothing to read, the result is null.
                    if (!bsonReader.Read()) return null;
                    token = JToken.ReadFrom(bsonReader);
                    // If the stream has not reached its end after one token, extra data followed
                    // the first document. The error carries the "tn" read from the parsed token so
                    // it can still be matched to its transaction.
                    if (datagramStream.Position != datagramStream.Length)
                    {
                        throw new CommunicationException(
                            (int?)token["tn"],
                            CommunicationStatusCode.InvalidDataFormat,
                            "Received datagram contains more than one BSON token.");
                    }
                }
            }
            catch (JsonReaderException jre)
            {
                // Malformed BSON becomes InvalidDataFormat without a transaction number, because
                // none could be read.
                throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, jre.Message);
            }

            return token.JsonTokenToSerializationMessage(MessageResolver);
        }

        protected override void WriteInternal(SerializationMessage message)
        {
            JObject json = message.CreateJsonObjectFromSerializationMessage(MessageResolver);

            int writtenBytes;
            using (MemoryStream memoryStream = new MemoryStream(_writeBuffer, 0, _writeBuffer.Length))
            using (BsonWriter bsonWriter = new BsonWriter(memoryStream))
            {
                json.WriteTo(bsonWriter);
                bsonWriter.Flush();
                // After Flush, Position equals the number of BSON bytes written from offset 0, and
                // that count bounds both the log output and the send.
                writtenBytes = (int)memoryStream.Position;
            }
            Log?.Debug("Sending binary datagram: " + BitConverter.ToString(_writeBuffer, 0, writtenBytes));
            _datagramService.SendBinary(_writeBuffer, writtenBytes);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here. The datagram service is released only on explicit
            // disposal, not from a finalizer path.
            if (IsDisposed) return;

            if (disposing)
            {
                SerializerHelper.DisposeIoObjectSafely(_datagramService, Log);
            }

            base.Dispose(disposing);
        }
    }
}
