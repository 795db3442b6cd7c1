using System;
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;
using Utils.Logger;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// Constructs a message mapper and supports constructed instance.
    /// </summary>
    public class GenericTextMessageMapper : ITextMessageMapper
    {
        /// <summary>
        /// Configuration this instance uses.
        /// </summary>
        public GenericTextConfiguration ConcreteConfig { get; }

        /// <summary>
        /// Configuration this instance uses.
        /// </summary>
        public TextProtocolConfiguration Config => ConcreteConfig;

        /// <summary>
        /// Sets up the instance. Cannot be called directly - use the configuration object.
        /// </summary>
        /// <param name="config">Protocol configuration</param>
        internal GenericTextMessageMapper(GenericTextConfiguration config)
        {
            ConcreteConfig = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Initializes the message resolver to have correct mappings set up.
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            MessageTypeResolver resolver = new MessageTypeResolver(false);

            // Only the first variant of each one-character command is registered, and that is also
            // the one sent.
            resolver.AddMessageType(typeof(GenericTextStartMeasuring), ((char)GenericTextOneCharMessageName.StartMeasuring0).ToString());
            resolver.AddMessageType(typeof(GenericTextStopMeasuring), ((char)GenericTextOneCharMessageName.StopMeasuring0).ToString());

            return resolver;
        }

        /// <summary>
        /// Subscribes the server to the value notifications that are sent by this protocol.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            if (eventSubscriber == null)
            {
                throw new ArgumentNullException(nameof(eventSubscriber));
            }

            eventSubscriber.ReSubscribeServerEvent<GenericRealTimeValuesNotification>();
            eventSubscriber.ReSubscribeServerEvent<GenericComputedValuesNotification>();
        }

        /// <summary>Converts the serialized message string into an equivalent object.</summary>
        /// <param name="messageString">String read from the network.</param>
        /// <returns>Constructed message or null if the message cannot be deserialized</returns>
        [Pure]
        public SerializationMessage MapStringToMessage([NotNull] string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            try
            {
                // A one-character command is tried first; otherwise the text is parsed as values,
                // which returns null when the prefix does not match.
                object objectToReturn = (object)TryParseOneCharCommand(messageString) ??
                                        GenericRealTimeValuesNotification.CreateFromSerializedString(messageString, ConcreteConfig);

                if (objectToReturn != null)
                {
                    return new SerializationMessage(null, objectToReturn);
                }
            }
            catch (FormatException exception)
            {
                Log.Warn("Failed to parse received message into values or command.", exception);
            }
            return null;
        }

        /// <summary>
        /// Attempts parsing the string containing command/request. It may contain just a single
        /// character, making the deserialization unreliable (some bit errors may occur). This is not
        /// an error, because serial communication is subject to noise.
        /// </summary>
        /// <param name="messageString">Message containing the command/request</param>
        /// <returns>Instance of the request or null</returns>
        /// <exception cref="ArgumentNullException">When the argument is null.</exception>
        [Pure]
        private static IRequest TryParseOneCharCommand([NotNull] string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            // Only a message of exactly one character can be a command, so a command character
            // followed by other text is parsed as values instead.
            if (messageString.Length != 1)
            {
                return null;
            }

            // Each command accepts two alternative characters, so either one is understood on
            // receipt.
            switch ((GenericTextOneCharMessageName)messageString[0])
            {
                case GenericTextOneCharMessageName.StartMeasuring0:
                case GenericTextOneCharMessageName.StartMeasuring1:
                    return new GenericTextStartMeasuring();
                case GenericTextOneCharMessageName.StopMeasuring0:
                case GenericTextOneCharMessageName.StopMeasuring1:
                    return new GenericTextStopMeasuring();
            }

            return null;
        }

        /// <summary>Converts the message object into its serialized string.</summary>
        /// <param name="serializationMessage">Message instance to serialize. It can be null in some cases
        /// as defined by the concrete implementation of the message mapper.</param>
        /// <returns>Serialized message to be sent</returns>
        [Pure]
        public string MapMessageToString(SerializationMessage serializationMessage)
        {
            if (serializationMessage == null)
            {
                throw new ArgumentNullException(nameof(serializationMessage));
            }

            switch (serializationMessage.Object)
            {
                // We need to send the command to the instrument controller.
                case GenericTextStartMeasuring _:
                    return ((char)GenericTextOneCharMessageName.StartMeasuring0).ToString();
                case GenericTextStopMeasuring _:
                    return ((char)GenericTextOneCharMessageName.StopMeasuring0).ToString();
                case GenericValues measuredValues:
                    // Client might want to send some measured values in a reply.
                    return measuredValues.ToSerializedString(ConcreteConfig);
                case StatusData _:
                    // Client may want to send status update, however this would be of the generic type...
                    return null;
                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType,
                        "Received message object type " + serializationMessage.Object.GetType().Name +
                        " which is unknown by this protocol.");
            }
        }

        #region Class fields

        private static readonly ILogger Log = LogManager.GetLogger(typeof(GenericTextMessageMapper));

        #endregion
    }
}
