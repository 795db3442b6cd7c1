/*
 * Reads and writes a continuous stream of BSON documents over one Stream, with both synchronous
 * and asynchronous paths. The reader allows several top-level documents in a row, so one stream
 * carries many messages. The async read takes a try-lock and throws if another read holds it,
 * while the async write waits for the write lock. Concurrent writes are therefore queued, but an
 * overlapping async read is an error. Each message is converted with the shared JSON helper.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utils.Common;
using GalriNor.Types.Utilities;

namespace Utility.Messaging.Protocols.JsonApi
{
    public class BsonMessageSerializer : BinaryMessageSerializerBase, IMessageSerializerAsync
    {
        private readonly BsonReader _bsonReader;
        private readonly BsonWriter _bsonWriter;
        private IReadOnlyMessageTypeResolver MessageResolver => Config.MessageResolver;

        internal BsonMessageSerializer(Stream stream, BinaryJsonConfiguration config) : base(config)
        {
            // SupportMultipleContent lets the reader move past the end of one document to the next
            // one instead of stopping.
            _bsonReader = new BsonReader(stream) { SupportMultipleContent = true };
            _bsonWriter = new BsonWriter(stream);
        }

        [PublicAPI]
        public async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();

            using (SlimTryLock.UnLocker unLocker = ReadLock.TryAcquireWithUnLocker())
            {
                // A null unlocker means the read lock could not be taken. When it is not null, the
                // using block releases the lock on every exit path.
                if (unLocker == null) throw new InvalidOperationException("Data is already being read.");

                // False means the stream has no further content; like the synchronous path, this
                // returns null.
                if (!await _bsonReader.ReadAsync().ConfigureAwait(false)) return null;
                JToken token;
                try
                {
                    token = await JToken.ReadFromAsync(_bsonReader).ConfigureAwait(false);
                }
                catch (JsonReaderException jre)
                {
                    throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, jre.Message);
                }

                return token.JsonTokenToSerializationMessage(MessageResolver);
            }
        }

        /// <summary>
        /// Same steps as ReadAsync, but this method takes no read lock itself.
        /// </summary>
        protected override SerializationMessage ReadInternal()
        {
            if (!_bsonReader.Read()) return null;
            JToken token;
            try
            {
                token = JToken.ReadFrom(_bsonReader);
            }
            catch (JsonReaderException jre)
            {
                throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, jre.Message);
            }

            return token.JsonTokenToSerializationMessage(MessageResolver);
        }
        
        [PublicAPI]
        public async Task WriteAsync(SerializationMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            CheckNotDisposed();
            // Waiting on the write lock serializes concurrent WriteAsync calls, so their documents
            // do not interleave on the shared stream.
            using (await WriteLock.LockAsync().ConfigureAwait(false))
            {
                JObject json = message.CreateJsonObjectFromSerializationMessage(MessageResolver);
                await json.WriteToAsync(_bsonWriter).ConfigureAwait(false);
                // Flushing after each message pushes the document out at once instead of leaving
                // it buffered until a later write.
                await _bsonWriter.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same conversion and flush as WriteAsync, without the null check or the write lock here.
        /// </summary>
        protected override void WriteInternal(SerializationMessage message)
        {
            JObject json = message.CreateJsonObjectFromSerializationMessage(MessageResolver);
            json.WriteTo(_bsonWriter);
            _bsonWriter.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here. The writer and reader, both built on the same stream,
            // are released only on explicit disposal.
            if (IsDisposed) return;

            if (disposing)
            {
                _bsonWriter.DisposeIoObjectSafely(Log);
                _bsonReader.DisposeIoObjectSafely(Log);
            }

            base.Dispose(disposing);
        }
    }
}
