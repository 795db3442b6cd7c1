/*
 * Translates between PulseGen protocol lines and message objects in both directions. Reading a
 * line tries, in order, a status reply, the four reply prefixes, the two exact measuring event
 * lines, and finally commands sorted by how many parameters they carry, using the parsers in
 * PulseGenConfiguration. Writing asks the object for its own text or formats a StatusData.
 * CreateMessageResolver registers every message type under a name, and InitializeForServer
 * subscribes the server to the two measuring events.
 */
using System;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenMessageMapper : ITextMessageMapper
    {
        private readonly PulseGenConfiguration _configuration;

        internal PulseGenMessageMapper([NotNull] PulseGenConfiguration configuration)
        {
            _configuration = configuration;
        }

        public TextProtocolConfiguration Config => _configuration;

        /// <summary>
        /// Commands are registered under their wire names, while replies and the parameterised
        /// commands get descriptive names such as "issuePulses".
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var messageResolver = new MessageTypeResolver(false);
            messageResolver.AddMessageType(typeof(PulseGenGetDeviceInfo), PulseGenGetDeviceInfo.MessageName);
            messageResolver.AddMessageType(typeof(PulseGenDeviceInfoMessage), "deviceInfoMessage");

            messageResolver.AddMessageType(typeof(PulseGenGetVersion), PulseGenGetVersion.MessageName);
            messageResolver.AddMessageType(typeof(PulseGenDeviceVersionMessage), "deviceVersionMessage");

            messageResolver.AddMessageType(typeof(PulseGenIssuePulses), "issuePulses");

            messageResolver.AddMessageType(typeof(PulseGenStartMeasuring),
                                           PulseGenStartMeasuring.MessageName);
            messageResolver.AddMessageType(typeof(PulseGenStopMeasuring),
                                           PulseGenStopMeasuring.MessageName);

            messageResolver.AddMessageType(typeof(PulseGenSetOutputMode), "setOutputMode");
            messageResolver.AddMessageType(typeof(PulseGenGetOutputMode), PulseGenGetOutputMode.MessageName);
            messageResolver.AddMessageType(typeof(PulseGenOutputModeMessage), "outputModeMessage");

            messageResolver.AddMessageType(typeof(PulseGenSetTriggerMode), "setTriggerMode");
            messageResolver.AddMessageType(typeof(PulseGenGetTriggerMode), PulseGenGetTriggerMode.MessageName);
            messageResolver.AddMessageType(typeof(PulseGenTriggerModeMessage), "triggerModeMessage");

            return messageResolver;
        }

        /// <summary>
        /// Throws on a null subscriber; otherwise subscribes the server to the start and stop
        /// measuring notifications.
        /// </summary>
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            if (eventSubscriber == null)
            {
                throw new ArgumentNullException(nameof(eventSubscriber));
            }

            eventSubscriber.ReSubscribeServerEvent<PulseGenStartMeasuring>();
            eventSubscriber.ReSubscribeServerEvent<PulseGenStopMeasuring>();
        }

        /// <summary>
        /// Returns null for a command name it does not recognise. A line that none of the three
        /// command parsers can split or accept ends with the exception from
        /// ParseCommandMultiParameter reaching the caller, so "HELLO" throws with UnknownCmd.
        /// </summary>
        [CanBeNull]
        public SerializationMessage MapStringToMessage(string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            // parse status messages and message responses
            var statusData = PulseGenConfiguration.TryParseStatusData(messageString);
            // Status replies are checked first, so "SDM <ok>" becomes StatusData rather than
            // failing the single-parameter parse on a non-integer.
            if (statusData != null)
            {
                return new SerializationMessage(null, statusData);
            }

            // Reply prefixes must be tested before the command parsers, because a line such as
            // "VER HW:2 SW:15" would fail all three of them and throw. A prefixed line that does
            // not fit its reply pattern throws ArgumentException from FromResponse.
            if (messageString.StartsWith(PulseGenDeviceInfoMessage.MessagePrefix))
            {
                return new SerializationMessage(null, PulseGenDeviceInfoMessage.FromResponse(messageString));
            }

            if (messageString.StartsWith(PulseGenDeviceVersionMessage.MessagePrefix))
            {
                return new SerializationMessage(null, PulseGenDeviceVersionMessage.FromResponse(messageString));
            }

            if (messageString.StartsWith(PulseGenOutputModeMessage.MessagePrefix))
            {
                return new SerializationMessage(null, PulseGenOutputModeMessage.FromResponse(messageString));
            }

            if (messageString.StartsWith(PulseGenTriggerModeMessage.MessagePrefix))
            {
                return new SerializationMessage(null, PulseGenTriggerModeMessage.FromResponse(messageString));
            }

            // parse known commands
            switch (messageString)
            {
                // Event lines are matched whole and untrimmed; "EIO R <ok>" would otherwise split
                // as command "EIO" with parameters and be rejected.
                case PulseGenStartMeasuring.MessageName:
                    return new SerializationMessage(null, new PulseGenStartMeasuring());
                case PulseGenStopMeasuring.MessageName:
                    return new SerializationMessage(null, new PulseGenStopMeasuring());
            }

            // The parsers signal a wrong parameter shape by throwing, so each catch moves on to
            // the next shape. "DEV" succeeds here, "SDM 1" fails here with Nok and is taken by the
            // single-parameter parse, and "POS 10|20" fails both and reaches the multi-parameter
            // parse.
            try
            {
                string command = PulseGenConfiguration.ParseCommandWithoutParameter(messageString);
                switch (command)
                {
                    case PulseGenGetDeviceInfo.MessageName:
                        return new SerializationMessage(null, new PulseGenGetDeviceInfo());
                    case PulseGenGetVersion.MessageName:
                        return new SerializationMessage(null, new PulseGenGetVersion());
                    case PulseGenGetOutputMode.MessageName:
                        return new SerializationMessage(null, new PulseGenGetOutputMode());
                    case PulseGenGetTriggerMode.MessageName:
                        return new SerializationMessage(null, new PulseGenGetTriggerMode());
                }
            }
            catch
            {
                // A recognised shape with an unknown name leaves its switch and ends at the final
                // null.
                try
                {
                    var (commandName, commandParameter) = PulseGenConfiguration.ParseCommandSingleParameter(messageString);
                    switch (commandName)
                    {
                        case PulseGenSetOutputMode.MessageName:
                            return new SerializationMessage(null, new PulseGenSetOutputMode(commandParameter));
                        case PulseGenSetTriggerMode.MessageName:
                            return new SerializationMessage(null, new PulseGenSetTriggerMode(commandParameter));
                    }
                }
                catch
                {
                    // This call is not wrapped, so its CommunicationException propagates out of
                    // the method.
                    var (commandName, commandParameter) = PulseGenConfiguration.ParseCommandMultiParameter(messageString);
                    if (commandName == PulseGenIssuePulses.MessageName)
                    {
                        return new SerializationMessage(null, new PulseGenIssuePulses(commandParameter));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any IPulseGenSerializableMessage writes its own text, and StatusData is formatted
        /// through PulseGenStatusCodeExtensions, so an Ok status for "SDM" becomes "SDM
        /// &lt;ok&gt;". Any other object throws with UnsupportedMessageType.
        /// </summary>
        public string MapMessageToString(SerializationMessage serializationMessage)
        {
            if (serializationMessage == null)
            {
                throw new ArgumentNullException(nameof(serializationMessage));
            }

            string messageString;
            switch (serializationMessage.Object)
            {
                case IPulseGenSerializableMessage pulseGenMessage:
                    messageString = pulseGenMessage.ToSerializedString();
                    break;
                case StatusData statusData:
                    messageString = PulseGenStatusCodeExtensions.StatusDataToSerializedString(statusData);
                    break;
                default:
                    throw new CommunicationException(null, CommunicationStatusCode.UnsupportedMessageType,
                                                     "Received message type '" +
                                                     serializationMessage.Object.GetType().Name +
                                                     "' is not supported.");
            }

            return messageString;
        }
    }
}
