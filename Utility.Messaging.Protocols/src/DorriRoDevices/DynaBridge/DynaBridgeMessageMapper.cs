/*
 * Maps DynaBridge text messages to typed messages and registers a name for each message type.
 * CreateMessageResolver builds the name table, and InitializeForServer re-subscribes the
 * unsolicited movement and homing notifications. Each Parse override handles one shape of text and
 * returns null when the text is not its own. ParseReply and ParseCommandWithoutParameter let the
 * base DorriRo mapper try first and fall back to DynaBridge codes only when the base returns null.
 * The multi-parameter parsers split on '|' and dispatch on the three-letter code, checking the
 * parameter count before calling FromParsedParameters.
 */
using JetBrains.Annotations;
using Utility.Messaging.Processors;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    public class DynaBridgeMessageMapper : DorriRoMessageMapper
    {
        /// <summary>
        /// The configuration and the DynaBridge reply and command factories are passed to the base
        /// mapper. This class keeps no state of its own.
        /// </summary>
        internal DynaBridgeMessageMapper([NotNull] DynaBridgeConfiguration configuration)
            : base(configuration,
                new DynaBridgeReplyFactory(),
                new DynaBridgeCommandFactory())
        {
        }

        internal static IMessageTypeResolver CreateMessageResolver()
        {
            var resolver = new MessageTypeResolver(false);

            // Each request type is grouped with the types that answer it. Every type gets exactly
            // one name, and no name is used twice.
            resolver.AddMessageType(typeof(DynaBridgeGetDeviceInfo), "DEV");
            resolver.AddMessageType(typeof(DynaBridgeDeviceInfoMessage), "deviceInfoMessage");

            resolver.AddMessageType(typeof(DynaBridgeGetVersion), "VER");
            resolver.AddMessageType(typeof(DorriRoVersionMessage), "versionMessage");

            resolver.AddMessageType(typeof(DynaBridgeResetDevice), "RST");

            resolver.AddMessageType(typeof(DynaBridgeGetSlaveList), "FSU");
            resolver.AddMessageType(typeof(DynaBridgeSlaveListMessage), "slaveListMessage");


            resolver.AddMessageType(typeof(DynaBridgeGetAcceleration), "getAcceleration");
            resolver.AddMessageType(typeof(DynaBridgeAccelerationMessage), "accelerationMessage");

            resolver.AddMessageType(typeof(DynaBridgeSetBusPowerControl), "setBusPowerControl");
            resolver.AddMessageType(typeof(DynaBridgeSetMotionDetection), "setMotionDetection");


            resolver.AddMessageType(typeof(DynaBridgeSetPulseTrigger), "setPulseTrigger");

            resolver.AddMessageType(typeof(DynaBridgeGetFocalLength), "getFocalLength");
            resolver.AddMessageType(typeof(DynaBridgeFocalLengthMessage), "focalLengthMessage");

            resolver.AddMessageType(typeof(DynaBridgeSetFocusValue), "setFocusValue");
            resolver.AddMessageType(typeof(DynaBridgeGetFocusValue), "getFocusValue");
            resolver.AddMessageType(typeof(DynaBridgeFocusValueMessage), "focusValueMessage");

            resolver.AddMessageType(typeof(DynaBridgeSetApertureValue), "setApertureValue");
            resolver.AddMessageType(typeof(DynaBridgeGetApertureValue), "getApertureValue");
            resolver.AddMessageType(typeof(DynaBridgeApertureValueMessage), "apertureValueMessage");

            resolver.AddMessageType(typeof(DynaBridgeSetCameraAxisTorque), "setCameraAxisTorque");
            resolver.AddMessageType(typeof(DynaBridgeGetCameraAxisPosition), "getCameraAxisPosition");
            resolver.AddMessageType(typeof(DynaBridgeCameraAxisPositionMessage), "cameraAxisPositionMessage");

            resolver.AddMessageType(typeof(DynaBridgeMoveCameraAxis), "moveCameraAxis");
            resolver.AddMessageType(typeof(DynaBridgeMovementBegin), "movementBegin");
            resolver.AddMessageType(typeof(DynaBridgeMovementEnd), "movementEnd");

            // Homing group: the command, its begin and end notifications, the status request and
            // the status reply.
            resolver.AddMessageType(typeof(DynaBridgeHomeCameraAxis), "homeCameraAxis");
            resolver.AddMessageType(typeof(DynaBridgeHomingBegin), "homingBegin");
            resolver.AddMessageType(typeof(DynaBridgeHomingEnd), "homingEnd");
            resolver.AddMessageType(typeof(DynaBridgeGetHomingStatus), "getHomingStatus");
            resolver.AddMessageType(typeof(DynaBridgeHomingStatusMessage), "homingStatusMessage");

            // Each call returns a new resolver, and DynaBridgeConfiguration.MessageResolver calls
            // this method on every property read.
            return resolver;
        }

        /// <summary>
        /// These are the same four notification types that ParseNotification can produce.
        /// </summary>
        public override void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            eventSubscriber.ReSubscribeServerEvent<DynaBridgeMovementBegin>();
            eventSubscriber.ReSubscribeServerEvent<DynaBridgeMovementEnd>();
            eventSubscriber.ReSubscribeServerEvent<DynaBridgeHomingBegin>();
            eventSubscriber.ReSubscribeServerEvent<DynaBridgeHomingEnd>();
        }

        private protected override SerializationMessage ParseReply(string messageString)
        {
            // Base DorriRo replies are tried first, so the switch below never sees a code that the
            // base mapper has already handled.
            var baseResult = base.ParseReply(messageString);
            if (baseResult != null)
                return baseResult;

            // Reply text needs at least one non-empty '|'-separated parameter. Without one,
            // parsing yields null and no reply matches.
            var parsed = DynaBridgeConfiguration.ParseCommandMultiParameter(messageString);
            if (parsed == null)
                return null;
            // ReSharper disable once RedundantAssignment  // ReSharper bug
            var (commandName, parameters) = parsed.Value;
            var parameterCount = parameters.Count;
            // Several codes here also appear among the commands, where they take fewer parameters.
            // For example, GMP is a position reply here with three parameters (address, axis,
            // position), while ParseStructuredCommand reads GMP with two parameters as the
            // request.
            switch (commandName)
            {
                case "FSU":
                    // FSU accepts one or more parameters, the only open-ended count in this
                    // switch.
                    return parameterCount < 1 ? null : new SerializationMessage(message: DynaBridgeSlaveListMessage.FromParsedParameters(parameters));
                case "GSA":
                    return parameterCount != 4 ? null : new SerializationMessage(message: DynaBridgeAccelerationMessage.FromParsedParameters(parameters));
                case "GFL":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeFocalLengthMessage.FromParsedParameters(parameters));
                case "GFV":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeFocusValueMessage.FromParsedParameters(parameters));
                case "GAV":
                    return parameterCount != 4 ? null : new SerializationMessage(message: DynaBridgeApertureValueMessage.FromParsedParameters(parameters));
                case "GMP":
                    // A wrong count returns null here, before
                    // DynaBridgeCameraAxisPositionMessage.FromParsedParameters can throw its Nok
                    // exception for the same case.
                    return parameterCount != 3 ? null : new SerializationMessage(message: DynaBridgeCameraAxisPositionMessage.FromParsedParameters(parameters));
                case "SMS":
                    // SMS replies need seven parameters: the camera address followed by six flags.
                    return parameterCount != 7 ? null : new SerializationMessage(message: DynaBridgeHomingStatusMessage.FromParsedParameters(parameters));
            }

            // Codes not listed above fall through to null.
            return null;
        }

        private protected override SerializationMessage ParseNotification(string messageString)
        {
            // Unlike replies and parameterless commands, notifications are not offered to the base
            // mapper first.
            var parsed = DynaBridgeConfiguration.ParseCommandMultiParameter(messageString);
            if (parsed == null)
                return null;
            // ReSharper disable once RedundantAssignment  // ReSharper bug
            var (commandName, parameters) = parsed.Value;
            var parameterCount = parameters.Count;
            if (parameterCount == 0)
                return null;

            // All four notifications take exactly two parameters, the camera address and the axis.
            // For example, 'SHB <address>|2' becomes a homing-begin notification, while 'SHB
            // <address>' returns null.
            switch (commandName)
            {
                case "SMB":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeMovementBegin.FromParsedParameters(parameters));
                case "SME":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeMovementEnd.FromParsedParameters(parameters));
                case "SHB":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeHomingBegin.FromParsedParameters(parameters));
                case "SHE":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeHomingEnd.FromParsedParameters(parameters));
            }

            return null;
        }

        private protected override SerializationMessage ParseCommandWithoutParameter(string messageString)
        {
            // Base parameterless commands are tried first. The only DynaBridge addition is FSU,
            // which without parameters is the slave-list request and with parameters is read by
            // ParseReply as the slave-list reply.
            var baseResult = base.ParseCommandWithoutParameter(messageString);
            if (baseResult != null)
                return baseResult;

            if (DynaBridgeConfiguration.ParseCommandWithoutParameter(messageString) == "FSU")
                return new SerializationMessage(message: new DynaBridgeGetSlaveList());

            return null;
        }

        private protected override SerializationMessage ParseCommandSingleParameter(string messageString)
        {
            // A null parse result makes parsed?.commandName null, so no case matches and the
            // method returns null. On a match, the single parameter is passed whole to
            // FromParsedParameter.
            var parsed = DynaBridgeConfiguration.ParseCommandSingleParameter(messageString);
            switch (parsed?.commandName)
            {
                case "GSA":
                    return new SerializationMessage(message: DynaBridgeGetAcceleration.FromParsedParameter(parsed.Value.parameter));
                case "BPC":
                    return new SerializationMessage(message: DynaBridgeSetBusPowerControl.FromParsedParameter(parsed.Value.parameter));
                case "MOD":
                    return new SerializationMessage(message: DynaBridgeSetMotionDetection.FromParsedParameter(parsed.Value.parameter));
                case "GFL":
                    return new SerializationMessage(message: DynaBridgeGetFocalLength.FromParsedParameter(parsed.Value.parameter));
                case "GFV":
                    return new SerializationMessage(message: DynaBridgeGetFocusValue.FromParsedParameter(parsed.Value.parameter));
                case "GAV":
                    return new SerializationMessage(message: DynaBridgeGetApertureValue.FromParsedParameter(parsed.Value.parameter));
                // SMS with one parameter is the homing-status request. With seven parameters,
                // ParseReply reads it as the status reply instead.
                case "SMS":
                    return new SerializationMessage(message: DynaBridgeGetHomingStatus.FromParsedParameter(parsed.Value.parameter));
            }

            return null;
        }

        private protected override SerializationMessage ParseStructuredCommand(string messageString)
        {
            // Empty parts between separators are dropped before counting. For example, 'SMH
            // <address>||1|0' still counts as three parameters.
            var parsed = DynaBridgeConfiguration.ParseCommandMultiParameter(messageString);
            if (parsed == null)
                return null;
            // ReSharper disable once RedundantAssignment  // ReSharper bug
            var (commandName, parameters) = parsed.Value;
            var parameterCount = parameters.Count;
            if (parameterCount == 0)
                return null;

            // Each code has a fixed parameter count. A mismatch returns null and never reaches the
            // command's own count check.
            switch (commandName)
            {
                case "CSP":
                    return parameterCount != 3 ? null : new SerializationMessage(message: DynaBridgeSetPulseTrigger.FromParsedParameters(parameters));
                case "SFV":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeSetFocusValue.FromParsedParameters(parameters));
                case "SAV":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeSetApertureValue.FromParsedParameters(parameters));
                case "SMT":
                    return parameterCount != 3 ? null : new SerializationMessage(message: DynaBridgeSetCameraAxisTorque.FromParsedParameters(parameters));
                case "GMP":
                    return parameterCount != 2 ? null : new SerializationMessage(message: DynaBridgeGetCameraAxisPosition.FromParsedParameters(parameters));
                case "SMM":
                    return parameterCount != 3 ? null : new SerializationMessage(message: DynaBridgeMoveCameraAxis.FromParsedParameters(parameters));
                case "SMH":
                    // SMH takes address, axis and direction. SMM above uses the same three slots,
                    // with a target position in place of the direction.
                    return parameterCount != 3 ? null : new SerializationMessage(message: DynaBridgeHomeCameraAxis.FromParsedParameters(parameters));
            }

            return null;
        }
    }
}
