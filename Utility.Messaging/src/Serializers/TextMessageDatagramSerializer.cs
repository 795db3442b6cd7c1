/*
 * Serializes messages as text datagrams through an IDatagramService, passing the configured
 * encoding and delimiter string on each receive and send. Mapping, whitespace filtering and
 * locking come from TextMessageSerializerBase.
 */
using Utility.Messaging.Common;
using Utils.Common;
using Utils.Logger;

namespace Utility.Messaging.Serializers
{
    public class TextMessageDatagramSerializer : TextMessageSerializerBase
    {
        private readonly IDatagramService _datagramService;

        public TextMessageDatagramSerializer(IDatagramService datagramService, ITextMessageMapper messageMapper)
            : base(messageMapper)
        {
            _datagramService = datagramService ?? throw new System.ArgumentNullException(nameof(datagramService));
        }

        protected override SerializationMessage ReadInternal()
        {
            while (true)
            {
                string datagram = _datagramService.ReceiveText(TextConfig.TextEncoding, TextConfig.GetTextMessageDelimiterAsString());

                // Loops until a datagram maps. A null datagram makes TryMapTextToMessage return
                // true with a null message, so the read ends with null.
                if (TryMapTextToMessage(datagram, out SerializationMessage message))
                    return message;

                Log?.Info($"Received text '{datagram}' did not map to any known message, waiting for another one.");
            }
        }

        protected override void WriteInternal(SerializationMessage message)
        {
            string text = TryMapMessageToText(message);

            if (text == null)
                return;

            _datagramService.SendText(text, TextConfig.TextEncoding, TextConfig.GetTextMessageDelimiterAsString());
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // The datagram service is disposed here, with failures logged and swallowed,
                // before the base marks the serializer disposed.
                SerializerHelper.DisposeIoObjectSafely(_datagramService, Log);
            }

            base.Dispose(disposing);
        }
    }
}
