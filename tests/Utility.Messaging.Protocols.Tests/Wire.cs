/*
 * Round-trips messages through the serializers DefaultMessageSerializerFactory creates, over
 * in-memory streams, either as bytes or as ASCII text.
 */
using System.IO;
using System.Text;
using Utility.Messaging.Protocols.Common;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.Tests
{
    /// <summary>Writes and reads messages through the serializers DefaultMessageSerializerFactory makes.</summary>
    internal static class Wire
    {
        public static byte[] WriteBytes(DefaultMessageSerializerFactory factory, object message)
        {
            var stream = new MemoryStream();
            // The bytes are copied after the serializer is disposed, so anything it writes on
            // disposal is included; MemoryStream.ToArray still works once the stream is closed.
            using (var serializer = factory.Create(stream, null))
                serializer.Write(new SerializationMessage(message));
            return stream.ToArray();
        }

        /// <summary>
        /// ASCII decoding turns any byte above 127 into '?', so this suits text formats only.
        /// </summary>
        public static string Write(DefaultMessageSerializerFactory factory, object message) => Encoding.ASCII.GetString(WriteBytes(factory, message));

        public static object Read(DefaultMessageSerializerFactory factory, byte[] bytes)
        {
            using var serializer = factory.Create(new MemoryStream(bytes), null);
            // Returns null when Read yields no message.
            return serializer.Read()?.Object;
        }

        public static object Read(DefaultMessageSerializerFactory factory, string text) => Read(factory, Encoding.ASCII.GetBytes(text));

        public static DefaultMessageSerializerFactory Factory(MessageSerializerType type) => new(type);
    }
}
