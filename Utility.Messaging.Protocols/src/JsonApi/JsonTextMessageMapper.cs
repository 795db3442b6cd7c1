/*
 * Maps JSON text to messages and back through the shared helper, using the configuration's
 * resolver for type names. Parse errors become InvalidDataFormat and include the full input text.
 * Output is compact single-line JSON.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.JsonApi
{
    public class JsonTextMessageMapper : ITextMessageMapper
    {
        public TextProtocolConfiguration Config { get; }

        private IReadOnlyMessageTypeResolver MessageResolver => Config.MessageResolver;

        internal JsonTextMessageMapper(TextJsonConfiguration config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Does nothing with the subscriber.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
        }

        [Pure]
        public SerializationMessage MapStringToMessage(string messageString)
        {
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));

            JToken token;
            try
            {
                // Parse accepts any JSON value; tokens that are not objects are rejected
                // afterwards by the helper as InvalidJsonToken.
                token = JToken.Parse(messageString);
            }
            catch (JsonReaderException jre)
            {
                // The parser's message and the whole received text are joined so the error shows
                // exactly what arrived.
                throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, jre.Message + "Full: " + messageString);
            }

            return token.JsonTokenToSerializationMessage(MessageResolver);
        }

        [Pure]
        public string MapMessageToString(SerializationMessage serializationMessage)
        {
            if (serializationMessage == null) throw new ArgumentNullException(nameof(serializationMessage));

            // Payload fields come first, and "name" and then "tn" are appended after them. For
            // example, a payload with field x=1 and transaction 3 gives {"x":1,"name":"A","tn":3}.
            return serializationMessage.CreateJsonObjectFromSerializationMessage(MessageResolver).ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
