/*
 * Converts between Json.NET tokens and SerializationMessage. The message type travels as a "name"
 * property and the optional transaction number as a "tn" property, both inside the same JSON
 * object as the payload's own fields. Reading looks up the type for the name through the resolver
 * and deserializes the whole object into it. Writing serializes the payload, adds both properties
 * and refuses payloads that already have either one. Failures become CommunicationException with a
 * status code and, when known, the transaction number.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.JsonApi
{
    internal static class JsonSerializationHelper
    {
        [Pure]
        public static SerializationMessage JsonTokenToSerializationMessage(
            [NotNull] this JToken token,
            [NotNull] IReadOnlyMessageTypeResolver resolver)
        {
            if (token == null) throw new System.ArgumentNullException(nameof(token));
            if (resolver == null) throw new System.ArgumentNullException(nameof(resolver));

            // The transaction number is read before the object check so later errors can carry it.
            // For example, {"name":"A","tn":7} gives 7; a missing "tn" or a non-object token gives
            // null.
            int? transactionNumber = token.Type == JTokenType.Object ? (int?)token["tn"] : null;

            if (!(token is JObject obj))
            {
                throw new CommunicationException(transactionNumber, CommunicationStatusCode.InvalidJsonToken, $"Expected a json object in the input stream, got {token.Type}.");
            }
            string name = (string)obj["name"];
            if (name == null) throw new CommunicationException(transactionNumber, CommunicationStatusCode.MissingMessageName, "Missing name property, do not the type for de-serialization.");

            System.Type messageType = resolver.GetMessageType(name);
            object message;
            try
            {
                // The whole object is deserialized, including "name" and "tn". With Json.NET's
                // default settings, properties that have no matching member on the target type are
                // ignored.
                message = token.ToObject(messageType);
            }
            catch (System.Exception e) when (e is System.ArgumentException || e is Newtonsoft.Json.JsonException)
            {
                throw new CommunicationException(transactionNumber, CommunicationStatusCode.InvalidDataFormat, "The Json object could not be converted to '" + messageType.Name + "'.");
            }
            return new SerializationMessage(transactionNumber, message);
        }

        [Pure]
        public static JObject CreateJsonObjectFromSerializationMessage(
            [NotNull] this SerializationMessage message,
            [NotNull] IReadOnlyMessageTypeResolver resolver)
        {
            if (message == null) throw new System.ArgumentNullException(nameof(message));
            if (resolver == null) throw new System.ArgumentNullException(nameof(resolver));

            JObject json;
            try
            {
                // FromObject throws ArgumentException when the payload serializes to something
                // other than an object, such as a string or an array.
                json = JObject.FromObject(message.Object);
            }
            catch (System.ArgumentException)
            {
                throw new CommunicationException(message.TransactionNumber, CommunicationStatusCode.InvalidDataFormat, "The object type " + message.Object.GetType().Name + " could not be converted to Json object.");
            }
            // An existing "name" would be overwritten below, and reading the message back would
            // then resolve the resolver's type for that name rather than the payload's own value.
            if (json["name"] != null)
            {
                throw new CommunicationException(message.TransactionNumber, CommunicationStatusCode.DuplicateMessageName, "The object type " + message.Object.GetType().Name + " already contains a name property.");
            }

            string name = resolver.GetMessageName(message.Object.GetType());

            json["name"] = name;
            // "tn" is added only when a transaction number is present. A message without one has
            // no "tn" property, which reading maps back to null.
            if (message.TransactionNumber != null)
            {
                if (json["tn"] != null)
                {
                    throw new CommunicationException(message.TransactionNumber, CommunicationStatusCode.DuplicateTransactionNumber, "The object type " + message.Object.GetType().Name + " already contains a tn property.");
                }
                json["tn"] = message.TransactionNumber.Value;
            }

            return json;
        }
    }
}
