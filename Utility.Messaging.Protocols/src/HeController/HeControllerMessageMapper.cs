using System;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// Constructs a message mapper and supports constructed instance.
    /// </summary>
    public class HeControllerMessageMapper : ITextMessageMapper
    {
        #region Protocol configuration

        [NotNull]
        private readonly HeControllerConfiguration _configuration;

        /// <summary>
        /// Sets up the instance. Cannot be called directly - use the configuration object.
        /// </summary>
        /// <param name="configuration">Protocol configuration</param>
        internal HeControllerMessageMapper([NotNull] HeControllerConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Initializes the message resolver to have correct mappings set up.
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var resolver = new MessageTypeResolver(false);
            resolver.AddMessageType(typeof(HeControllerStartTestCommand), HeControllerStartTestCommand.MessageName);
            resolver.AddMessageType(typeof(HeControllerStopAllCommand), HeControllerStopAllCommand.MessageName);
            resolver.AddMessageType(typeof(HeControllerPointCenterDistanceNotification), HeControllerPointCenterDistanceNotification.MessageName);

            return resolver;
        }

        /// <summary>
        /// Configuration this instance uses.
        /// </summary>
        public TextProtocolConfiguration Config => _configuration;
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing for this controller.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
        }

        /// <summary>
        /// Maps the serialized message string into a Request.
        /// </summary>
        /// <param name="messageString">Expected message string that's a known command or returned status.</param>
        /// <returns>Unpacked message</returns>
        /// <exception cref="FormatException">When a distance message could not be parsed.</exception>
        public SerializationMessage MapStringToMessage([NotNull] string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            // Status codes are checked first, so a message equal to "OK" or "ER|" is always
            // treated as status and never as a command.
            var statusCode = HeControllerStatusCodeExtensions.TryConvertSerializedStringToCode(messageString);
            if (statusCode != null)
            {
                return new SerializationMessage(null,
                    HeControllerStatusCodeExtensions.ToStatusData(statusCode.Value));
            }

            if (messageString == HeControllerStartTestCommand.MessageName)
            {
                return new SerializationMessage(null, new HeControllerStartTestCommand());
            }

            if (messageString == HeControllerStopAllCommand.MessageName)
            {
                return new SerializationMessage(null, new HeControllerStopAllCommand());
            }

            // A prefix match is enough here; a bad distance payload throws FormatException from
            // the configuration rather than returning null.
            if (messageString.StartsWith(HeControllerPointCenterDistanceNotification.MessageName))
            {
                var distanceNotification = HeControllerPointCenterDistanceNotification.CreateFromSerializedString(messageString);
                return new SerializationMessage(null, distanceNotification);
            }

            // Anything unrecognised yields null instead of an exception.
            return null;
        }

        /// <summary>
        /// Converts a message object into its serialized equivalent string.
        /// </summary>
        public string MapMessageToString([NotNull] SerializationMessage serializationMessage)
        {
            if (serializationMessage == null)
            {
                throw new ArgumentNullException(nameof(serializationMessage));
            }

            switch (serializationMessage.Object)
            {
                case HeControllerStartTestCommand _:
                    return HeControllerStartTestCommand.MessageName;
                case HeControllerStopAllCommand _:
                    return HeControllerStopAllCommand.MessageName;
                case HeControllerPointCenterDistanceNotification displacementNotification:
                    return displacementNotification.ToSerializedString();
                // Status replies are reduced to OK or ER; every non-success code collapses to the
                // single error string.
                case StatusData status:
                    return HeControllerStatusCodeExtensions.StatusDataToSerializedString(status);
                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType,
                        "Received message type '" + serializationMessage.Object.GetType().Name + "' is not supported.");
            }
        }

        #endregion
    }
}
