/*
 * Converts between received DorriRo text lines and message objects. Incoming lines are tried in a
 * fixed order: status acknowledgement, device reply, notification, then command. The first parser
 * that returns a message wins, so a later parser never sees a line an earlier one accepted, and a
 * line nobody accepts maps to null. The injected factories build replies and bare commands.
 * Derived mappers supply notifications, parameterised commands and server setup. Outgoing messages
 * serialize themselves, except StatusData, which is written as DorriRo status text.
 */
using System;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    /// <inheritdoc />
    public abstract class DorriRoMessageMapper : ITextMessageMapper
    {
        /// <summary>
        /// Turns a whole reply line into a device message, or returns null when it does not
        /// recognise the line.
        /// </summary>
        private IXSightCommonReplyFactory CommonReplyFactory { get; }
        /// <summary>
        /// Turns a bare command name into a command message, or returns null for an unknown name.
        /// </summary>
        private IXSightCommonCommandFactory CommonCommandFactory { get; }

        /// <inheritdoc />
        public TextProtocolConfiguration Config { get; }

        /// <summary>
        /// The constructor is internal, so concrete mappers can only be declared in this assembly.
        /// </summary>
        internal DorriRoMessageMapper(
            DorriRoConfiguration configuration,
            IXSightCommonReplyFactory commonReplyFactory,
            IXSightCommonCommandFactory commonCommandFactory)
        {
            Config = configuration;
            CommonReplyFactory = commonReplyFactory;
            CommonCommandFactory = commonCommandFactory;
        }

        /// <inheritdoc />
        public SerializationMessage MapStringToMessage(string messageString)
        {
            // The order matters. For example, "SDM <ok>" is taken as a status here, before the
            // command parsers could read it as "SDM" with parameter "<ok>".
            return ParseStatus(messageString)
                   ?? ParseReply(messageString)
                   ?? ParseNotification(messageString)
                   ?? ParseCommand(messageString);
        }

        /// <inheritdoc />
        /// <exception cref="CommunicationException">Thrown with 'MessageNotSupported' status code if the message is not supported.</exception>
        public string MapMessageToString(SerializationMessage serializationMessage)
        {
            string returnString;
            // Message objects are checked before StatusData. Any other payload type throws with
            // UnsupportedMessageType.
            switch (serializationMessage.Object)
            {
                case IXSightMessage commonMessage:
                    returnString = commonMessage.ToSerializedString();
                    break;

                case StatusData statusData:
                    // A status is written as "<name> <ok>", "<name> <nok>" or "UNKNOWN CMD".
                    returnString = DorriRoStatusCodeExtensions.StatusDataToSerializedString(statusData);
                    break;

                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType, $"Received message type '{serializationMessage.Object.GetType().Name}' is not supported.");
            }

            return returnString;
        }

        private static SerializationMessage ParseStatus(string messageString)
        {
            var status = DorriRoConfiguration.ParseStatusData(messageString);
            return status is null ? null : new SerializationMessage(null, status);
        }

        /// <summary>
        /// Virtual, so a derived mapper can replace the reply-factory lookup.
        /// </summary>
        private protected virtual SerializationMessage ParseReply(string messageString)
        {
            var resultMessage = CommonReplyFactory.Create(messageString);
            return resultMessage is null ? null : new SerializationMessage(null, resultMessage);
        }

        private protected abstract SerializationMessage ParseNotification(string messageString);

        private SerializationMessage ParseCommand(string messageString)
        {
            // Bare names are tried first, then single-parameter forms, then structured forms. An
            // unknown bare name returns null here and falls through to the later parsers.
            return ParseCommandWithoutParameter(messageString)
                   ?? ParseCommandSingleParameter(messageString)
                   ?? ParseStructuredCommand(messageString);
        }

        private protected virtual SerializationMessage ParseCommandWithoutParameter(string messageString)
        {
            // Null unless the trimmed line is exactly a three-character name.
            var command = DorriRoConfiguration.ParseCommandWithoutParameter(messageString);
            if (command is null)
            {
                return null;
            }

            var resultMessage = CommonCommandFactory.Create(command);
            return resultMessage is null ? null : new SerializationMessage(null, resultMessage);
        }

        private protected abstract SerializationMessage ParseCommandSingleParameter(string messageString);

        private protected abstract SerializationMessage ParseStructuredCommand(string messageString);

        /// <inheritdoc />
        public abstract void InitializeForServer(IServerEventSubscriber eventSubscriber);
    }
}
