using System;
using System.IO;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.Common
{
    /// <summary>
    /// This serializer receives text terminated with carriage return and maps it to a message object.
    /// </summary>
    public class CrDelimiterMessageSerializer : TextMessageSerializer
    {
        private readonly ISerialPort _serialPort;

        /// <summary>
        /// Creates a new serializer.
        /// </summary>
        /// <param name="stream">Stream to use for serialization.</param>
        /// <param name="serialPort">Serial port instance.</param>
        /// <param name="messageMapper">Text to message mapper to use.</param>
        public CrDelimiterMessageSerializer(Stream stream, ITextMessageMapper messageMapper, ISerialPort serialPort)
            : base(stream, messageMapper)
        {
            // The text is read from the port with ReadLine rather than from the stream, so the
            // line terminator set on the port decides where each line ends.
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        /// <inheritdoc />
        public override Task<SerializationMessage> ReadAsync()
        {
            // This task is finished synchronously, because we can read only 1 message at a time and the message itself is read synchronously and quite quickly.

            return Task.FromResult(ReadInternal());
        }

        /// <inheritdoc />
        protected override SerializationMessage ReadInternal()
        {
            // Read lines from the port until we can map something
            string text;
            SerializationMessage deserialized;
            // Lines that do not map are logged and skipped. The loop never returns null, so it
            // blocks until a line maps or ReadLine throws.
            do
            {
                text = _serialPort.ReadLine();

                if (TryMapTextToMessage(text, out deserialized))
                    return deserialized;

                Log?.Info($"Received text '{text}' did not map to any known message, waiting for another one.");
            } while (true);
        }
    }
}
