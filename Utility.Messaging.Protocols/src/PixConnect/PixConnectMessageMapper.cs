/*
 * Translates between PixConnect text lines and message objects. Incoming lines are tested in a
 * fixed order: the exact ?T query, then the !T= temperature prefix, then !Embedded= and
 * !WindowPos. A line matching none of them yields null. Outgoing messages are dispatched on their
 * runtime type to each message's own serializer; StatusData produces no text, and any other type
 * raises CommunicationException.
 */
using System;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PixConnect
{
    public class PixConnectMessageMapper : ITextMessageMapper
    {
        public PixConnectConfiguration ConcreteConfig { get; }
        public TextProtocolConfiguration Config => ConcreteConfig;

        internal PixConnectMessageMapper(PixConnectConfiguration config)
        {
            this.ConcreteConfig = config;
        }

        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var result = new MessageTypeResolver(false);
            // The temperature reply is registered under a fixed name, while the two setters are
            // registered under their text prefixes.
            result.AddMessageType(typeof(PixConnectReadMainTemperature), PixConnectReadMainTemperature.MessageName);
            result.AddMessageType(typeof(PixConnectMainTemperature), "mainTemperature");
            result.AddMessageType(typeof(PixConnectSetEmbedded), PixConnectSetEmbedded.MessagePrefix);
            result.AddMessageType(typeof(PixConnectSetWindowPosition), PixConnectSetWindowPosition.MessagePrefix);

            return result;
        }

        /// <summary>
        /// Left empty: this protocol subscribes to no server events.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
        }

        public SerializationMessage? MapStringToMessage(string messageString)
        {
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));

            // The query must match exactly, so "?T " with a trailing space is not recognised here.
            if (messageString == PixConnectReadMainTemperature.MessageName)
            {
                return new SerializationMessage(null, new PixConnectReadMainTemperature());
            }

            // CreateFromMessageString always returns a message or throws, so a line with this
            // prefix never falls through.
            if (messageString.StartsWith(PixConnectMainTemperature.MessagePrefix))
            {
                return new SerializationMessage(null, PixConnectMainTemperature.CreateFromMessageString(messageString));
            }

            if (messageString.StartsWith(PixConnectSetEmbedded.MessagePrefix))
            {
                var embedded = PixConnectSetEmbedded.TryCreateFromMessageString(messageString);
                // A failed parse does not return here. The line falls through to the next checks
                // and ends as null if nothing else matches.
                if (embedded != null)
                {
                    return new SerializationMessage(null, embedded);
                }
            }

            if (messageString.StartsWith(PixConnectSetWindowPosition.MessagePrefix))
            {
                var pos = PixConnectSetWindowPosition.TryCreateFromMessageString(messageString);
                if (pos != null)
                {
                    return new SerializationMessage(null, pos);
                }
            }

            return null;
        }

        public string? MapMessageToString(SerializationMessage serializationMessage)
        {
            if (serializationMessage == null) throw new ArgumentNullException(nameof(serializationMessage));

            switch (serializationMessage.Object)
            {
                case PixConnectReadMainTemperature _:
                {
                    // The query has no state, so its static serializer is used.
                    return PixConnectReadMainTemperature.ToSerializedString();
                }
                case PixConnectMainTemperature t:
                {
                    return t.ToSerializedString();
                }
                case PixConnectSetEmbedded embedded:
                {
                    return embedded.ToSerializedString();
                }
                case PixConnectSetWindowPosition pos:
                {
                    return pos.ToSerializedString();
                }
                case StatusData _:
                {
                    // Null tells the caller there is no text to send for status data.
                    return null;
                }
                default:
                {
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType, $"Received message type '{serializationMessage.Object.GetType().Name}' is not supported.");
                }
            }
        }
    }
}
