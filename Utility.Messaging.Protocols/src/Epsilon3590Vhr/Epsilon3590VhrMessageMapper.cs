using System;
using JetBrains.Annotations;
using Utils.Logger;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.Epsilon3590Vhr
{
    /// <summary>
    /// Mapper converts the serialized string &lt;-&gt; .NET object and assigns specified tags to the messages.
    /// </summary>
    public class Epsilon3590VhrMessageMapper : ITextMessageMapper
    {
        internal Epsilon3590VhrMessageMapper(Epsilon3590VhrConfiguration config)
        {
            // No null check, unlike the other mappers, so a null configuration is stored as is.
            ConcreteConfig = config;
        }

        /// <summary>
        /// Configuration this class uses.
        /// </summary>
        public Epsilon3590VhrConfiguration ConcreteConfig { get; }

        /// <summary>
        /// Configuration this instance uses.
        /// </summary>
        public TextProtocolConfiguration Config => ConcreteConfig;

        /// <summary>
        /// Initializes the message resolver to have correct mappings set up.
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var resolver = new MessageTypeResolver(false);

            // Add mappings between the serialized string and .NET classes.
            resolver.AddMessageType(typeof(Epsilon3590VhrReadValue), Epsilon3590VhrReadValue.MessageName);
            // The tag "value" only registers the type with the resolver; received values are
            // recognised by parsing, not by this tag.
            resolver.AddMessageType(typeof(Epsilon3590VhrValue), "value");

            return resolver;
        }

        /// <summary>
        /// Does nothing for this controller.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
        }

        /// <summary>
        /// Converts the serialized message string into an equivalent object.
        /// </summary>
        /// <param name="messageString">String read from the network.</param>
        /// <returns>Constructed message or null if the message cannot be deserialized</returns>
        /// <exception cref="ArgumentNullException">When the given string is null.</exception>
        public SerializationMessage MapStringToMessage([NotNull] string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            // Blank or whitespace-only lines are dropped rather than parsed as values.
            if (string.IsNullOrWhiteSpace(messageString))
            {
                // Indicator - probably an echo.
                return null;
            }

            if (messageString == Epsilon3590VhrReadValue.MessageName)
            {
                return new SerializationMessage(null, new Epsilon3590VhrReadValue());
            }

            // Any exception from parsing, not only FormatException, is logged and turned into a
            // null result.
            try
            {
                var value = Epsilon3590VhrValue.CreateFromMessageString(messageString);
                return new SerializationMessage(null, value);
            }
            catch (Exception exception)
            {
                Log.Warn($"Failed to parse the received message '{messageString}' into a value", exception);
            }
            return null;
        }

        /// <summary>
        /// Converts the message object into its serialized string.
        /// </summary>
        /// <param name="serializationMessage">Message instance to serialize. It can be null in some cases
        /// as defined by the concrete implementation of the message mapper.</param>
        /// <returns>Serialized message to be sent</returns>
        /// <exception cref="ArgumentNullException">When the given serialization message object is null.</exception>
        /// <exception cref="CommunicationException">When the object cannot be serialized.</exception>
        public string MapMessageToString([NotNull] SerializationMessage serializationMessage)
        {
            if (serializationMessage == null)
            {
                throw new ArgumentNullException(nameof(serializationMessage));
            }

            switch (serializationMessage.Object)
            {
                case Epsilon3590VhrReadValue _:
                    return Epsilon3590VhrReadValue.ToSerializedString();
                case Epsilon3590VhrValue value:
                    return value.ToSerializedString();
                case StatusData _:
                    // The client determines the serial message status based on received data in this case.
                    return null;
                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType,
                        $"Received message type '{serializationMessage.Object.GetType().Name}' is not supported.");
            }
        }

        #region Class fields

        private static readonly ILogger Log = LogManager.GetLogger(typeof(Epsilon3590VhrMessageMapper));

        #endregion
    }
}
