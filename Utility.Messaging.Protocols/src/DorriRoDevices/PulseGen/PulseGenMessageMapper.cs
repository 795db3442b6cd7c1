/*
 * Adapts the shared DorriRo text mapper to the PulseGen device: it supplies PulseGen reply and
 * command factories, registers PulseGen message types by name, and extends parsing with
 * PulseGen-specific text. The reply and parameterless-command overrides ask the base class first
 * and check their own names only when it returns null, so base handling wins on overlap.
 * Notification, single-parameter and structured parsing do not consult the base. The start and
 * stop measuring messages arrive as fixed notification strings, are registered under those same
 * strings, and are re-subscribed as server events.
 */
using Utility.Messaging.Protocols.PulseGen;
namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    using System;
    using System.Collections.Generic;
    using Processors;
    using Resolvers;
    using Serializers;

    public class PulseGenMessageMapper : DorriRoMessageMapper
    {
        internal PulseGenMessageMapper(PulseGenConfiguration configuration) 
            : base(configuration, new PulseGenReplyFactory(), new PulseGenCommandFactory())
        {
            
        }

        /// <summary>
        /// Each type is registered under a name: the query and reset commands under their
        /// MessageName constants, other messages under fixed labels, and the two measuring messages
        /// under their notification text.
        /// </summary>
        internal static IMessageTypeResolver CreateMessageResolver()
        {
            MessageTypeResolver typeMapper = new MessageTypeResolver(false);
            typeMapper.AddMessageType(typeof(PulseGenGetDeviceInfo), PulseGenGetDeviceInfo.MessageName);
            typeMapper.AddMessageType(typeof(PulseGenDeviceInfoMessage), "deviceInfoMessage");
            typeMapper.AddMessageType(typeof(PulseGenGetVersion), PulseGenGetVersion.MessageName);
            typeMapper.AddMessageType(typeof(DorriRoVersionMessage), "versionMessage");
            typeMapper.AddMessageType(typeof(PulseGenResetDevice), PulseGenResetDevice.MessageName);
            typeMapper.AddMessageType(typeof(PulseGenIssuePulses), "issuePulses");
            typeMapper.AddMessageType(typeof(PulseGenStartMeasuring), "EIO R <ok>");
            typeMapper.AddMessageType(typeof(PulseGenStopMeasuring), "EIO F <ok>");
            typeMapper.AddMessageType(typeof(PulseGenSetOutputMode), "setOutputMode");
            typeMapper.AddMessageType(typeof(PulseGenGetOutputMode), PulseGenGetOutputMode.MessageName);
            typeMapper.AddMessageType(typeof(PulseGenOutputModeMessage), "outputModeMessage");
            typeMapper.AddMessageType(typeof(PulseGenSetTriggerMode), "setTriggerMode");
            typeMapper.AddMessageType(typeof(PulseGenGetTriggerMode), PulseGenGetTriggerMode.MessageName);
            typeMapper.AddMessageType(typeof(PulseGenTriggerModeMessage), "triggerModeMessage");
            return typeMapper;
        }

        public override void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            // ParseNotification below produces both measuring messages, and they are re-subscribed
            // as server events here.
            eventSubscriber.ReSubscribeServerEvent<PulseGenStartMeasuring>();
            eventSubscriber.ReSubscribeServerEvent<PulseGenStopMeasuring>();
        }

        private protected override SerializationMessage ParseReply(string messageString)
        {
            SerializationMessage result = base.ParseReply(messageString);
            if (result != null)
            {
                return result;
            }

            // This is reached only when the base returned null. The name must be followed by a
            // space, so the bare query text is left to command parsing.
            if (messageString.StartsWith(PulseGenGetOutputMode.MessageName + " "))
            {
                return new SerializationMessage(message: PulseGenOutputModeMessage.FromResponse(messageString));
            }

            if (messageString.StartsWith(PulseGenGetTriggerMode.MessageName + " "))
            {
                return new SerializationMessage(message: PulseGenTriggerModeMessage.FromResponse(messageString));
            }

            return null;
        }

        private protected override SerializationMessage ParseNotification(string messageString)
        {
            // Matching is exact and case-sensitive. Both spellings, with and without a space
            // before <ok>, map to the same start or stop message, and any other text yields null.
            switch (messageString)
            {
                case "EIO R <ok>":
                    return new SerializationMessage(message: new PulseGenStartMeasuring());

                case "EIO F <ok>":
                    return new SerializationMessage(message: new PulseGenStopMeasuring());

                case "EIO R<ok>":
                    return new SerializationMessage(message: new PulseGenStartMeasuring());

                case "EIO F<ok>":
                    return new SerializationMessage(message: new PulseGenStopMeasuring());

                default:
                    return null;
            }
        }

        private protected override SerializationMessage ParseCommandWithoutParameter(string messageString)
        {
            SerializationMessage result = base.ParseCommandWithoutParameter(messageString);
            if (result != null)
            {
                return result;
            }

            // This is reached only when the base returned null. The shared DorriRoConfiguration
            // helper extracts the command text before it is matched against the two PulseGen query
            // names.
            string command = DorriRoConfiguration.ParseCommandWithoutParameter(messageString);

            switch (command)
            {
                case PulseGenGetOutputMode.MessageName:
                    return new SerializationMessage(message: new PulseGenGetOutputMode());

                case PulseGenGetTriggerMode.MessageName:
                    return new SerializationMessage(message: new PulseGenGetTriggerMode());

                default:
                    return null;
            }
        }

        private protected override SerializationMessage ParseCommandSingleParameter(string messageString)
        {
            (string Command, string Parameter)? command = DorriRoConfiguration.ParseCommandSingleParameter(messageString);

            // If the helper returns null, command?.Command is null and falls to default, so
            // command.Value is read only when a name matched.
            switch (command?.Command)
            {
                case PulseGenSetOutputMode.MessageName:
                    return new SerializationMessage(message: PulseGenSetOutputMode.FromParsedParameter(command.Value.Parameter));

                case PulseGenSetTriggerMode.MessageName:
                    return new SerializationMessage(message: PulseGenSetTriggerMode.FromParsedParameter(command.Value.Parameter));

                default:
                    return null;
            }
        }

        private protected override SerializationMessage ParseStructuredCommand(string messageString)
        {
            (string Command, IReadOnlyList<int> Parameters)? command = PulseGenConfiguration.ParseCommandMultiParameter(messageString);

            // Only the issue-pulses command is handled here; PulseGenConfiguration has already
            // decoded its integer parameters, which go straight into the message.
            if (command?.Command == PulseGenIssuePulses.MessageName)
            {
                return new SerializationMessage(message: new PulseGenIssuePulses(command.Value.Parameters));
            }

            return null;
        }
    }
}
