/*
 * Translates MercuryRT protocol text lines into message objects and back. Incoming lines are split
 * into tokens, and TryCreateMessageFromStrings then tries them in order: status codes first, then
 * client commands (TryCreateCommandFromStrings), then other named messages, and last a bare value
 * line (ParseStringToValues). Outgoing objects are serialized by MapMessageToString and
 * MapCommandToString. Three expectation fields, guarded by _thisLock, carry state between the two
 * directions: serializing a request arms a flag that changes how the next reply is read, so the
 * request must be mapped before its reply arrives. Subscriptions to real-time notifications are
 * switched on START and off on STOPPED.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.MercuryRt
{
    /// <summary>
    ///     A TextMessageMapper for the MercuryRT Protocol
    /// </summary>
    public class MercuryRtMessageMapper : ITextMessageMapper
    {
        #region Private Fields

        /// <summary>
        /// Guards every read and write of the three expectation fields, and every subscription
        /// change made through _eventSubscriber.
        /// </summary>
        private readonly object _thisLock = new object();

        /// <summary>
        /// When set, the next incoming status line is absorbed and returns null instead of becoming
        /// StatusData, and the flag is then cleared. It is armed when CHECKCALIB is serialized or
        /// after a computed-values line has been parsed.
        /// </summary>
        private bool _redundantStatusMessageExpected;
        /// <summary>
        /// Armed when GETVALS or GETLAST is serialized. It makes the next bare value line parse as
        /// MercuryRtComputedValues rather than as a real-time notification.
        /// </summary>
        private bool _computedValuesExpected;
        /// <summary>
        /// Non-null while a project listing is being collected. It is created when LISTPROJECTS is
        /// serialized, filled with each incoming non-status line, and handed back and reset when
        /// any status line arrives.
        /// </summary>
        private MercuryRtListedProjects _expectedListedProjects;
        /// <summary>
        /// Stays null until InitializeForServer runs; before that, the null-conditional calls make
        /// every subscription change a no-op.
        /// </summary>
        private IServerEventSubscriber _eventSubscriber;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Rejects a null configuration, so ConcreteConfig can be relied on without further null
        /// checks.
        /// </summary>
        internal MercuryRtMessageMapper(MercuryRtConfiguration config)
        {
            ConcreteConfig = config ?? throw new ArgumentNullException(nameof(config));
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     The concrete configuration.
        /// </summary>
        [NotNull]
        public MercuryRtConfiguration ConcreteConfig { get; }

        /// <inheritdoc />
        [NotNull]
        public TextProtocolConfiguration Config => ConcreteConfig;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public void InitializeForServer(IServerEventSubscriber eventSubscriber)
        {
            // Subscribes the STOPPED and LOADED notifications up front. Real-time value
            // notifications are subscribed only when a START command asks for them.
            _eventSubscriber = eventSubscriber ?? throw new ArgumentNullException(nameof(eventSubscriber));
            _eventSubscriber.ReSubscribeServerEvent<MercuryRtMeasuringStopped>();
            _eventSubscriber.ReSubscribeServerEvent<MercuryRtProjectLoaded>();
        }

        /// <inheritdoc />
        [CanBeNull]
        public SerializationMessage MapStringToMessage([NotNull] string messageString)
        {
            if (messageString == null)
                throw new ArgumentNullException(nameof(messageString));

            // Tokens come from the configuration's parser. The first token is the message name and
            // the rest are its parameters.
            var parts = MercuryRtConfiguration.ParseMessageString(messageString);

            // Accepts from one to six tokens, which is a name plus at most five parameters. For
            // example, "CHECKCALIB id ROUND 1.5 0.2 0.05" uses all six; a seventh token, or no
            // token at all, raises an Error status exception.
            if (parts.Length == 0 || parts.Length > 6)
                throw CreateException(MercuryRtStatusCode.Error, $"Received message string {messageString} contains too few or too many parts " +
                                                            "delimited by whitespace.");

            // Missing positions become null, and each downstream parser reads a null as an absent
            // parameter.
            string par0Str = parts[0];
            string par1Str = parts.Length > 1 ? parts[1] : null;
            string par2Str = parts.Length > 2 ? parts[2] : null;
            string par3Str = parts.Length > 3 ? parts[3] : null;
            string par4Str = parts.Length > 4 ? parts[4] : null;
            string par5Str = parts.Length > 5 ? parts[5] : null;

            // A null result also occurs when the line was absorbed as a project name during a
            // listing, or was a status line marked as redundant.
            object messageObject = TryCreateMessageFromStrings(par0Str, par1Str, par2Str, par3Str, par4Str, par5Str);
            // In case of unknown command we return NULL.
            if (messageObject == null)
                return null;
            // Otherwise we map the command to serializable message
            return new SerializationMessage(null, messageObject);
        }

        /// <inheritdoc />
        [CanBeNull]
        public string MapMessageToString([NotNull] SerializationMessage serializationMessage)
        {
            if (serializationMessage == null )
                throw new ArgumentNullException(nameof(serializationMessage));

            // Test standard messages.
            if (serializationMessage.Object is StatusData statusData)
                return statusData.StatusDataToSerializedString();
            
            // Objects seen as IRequest are serialized by MapCommandToString, which throws for any
            // request type it has no case for.
            if (serializationMessage.Object is IRequest request)
                return MapCommandToString(request);

            // Test MercuryRt messages.
            switch (serializationMessage.Object)
            {
                // Starting a listing replaces any unfinished collector, so names gathered earlier
                // for it are dropped.
                case MercuryRtListProjects listProjects:
                    lock (_thisLock)
                        _expectedListedProjects = new MercuryRtListedProjects();
                    return 
                        listProjects.ToSerializedString();
                // Each project name is followed by the delimiter, so the OK code is appended
                // directly. With names A and B and delimiter ";", this gives "A;B;" followed by
                // the OK string.
                case MercuryRtListedProjects listedProject:
                    return AppendCommandOk(listedProject.ToSerializedString(ConcreteConfig));
                // The armed flag makes the reply's value line parse as computed values rather than
                // a real-time notification.
                case MercuryRtRequestValues _:
                    lock (_thisLock)
                        _computedValuesExpected = true;
                    return "GETVALS";
                case MercuryRtRequestLastComputedValues _:
                    lock (_thisLock)
                        _computedValuesExpected = true;
                    return "GETLAST";
                // Computed values get the OK status appended; real-time notifications, in the next
                // case, are sent without it.
                case MercuryRtComputedValues computedValues:
                    return AppendCommandOk(computedValues.ToSerializedString(ConcreteConfig));
                case MercuryRtRealTimeValuesNotification realTimeValuesNotification:
                    return realTimeValuesNotification.ToSerializedString(ConcreteConfig);
                // Stopping measurement drops the real-time subscription on the sending side as
                // well.
                case MercuryRtMeasuringStopped _:
                    lock (_thisLock)
                        _eventSubscriber?.UnSubscribeServerEvent<MercuryRtRealTimeValuesNotification>();
                    return "STOPPED";
                case MercuryRtProjectLoaded _:
                    return "LOADED";
                // The server answers CHECKCALIB with both a status line and a CHECKCALIBRESULT
                // line. The flag makes the status line be swallowed, so the result message is what
                // gets reported.
                case MercuryRtCheckCalibration calibrationCheck:
                    lock (_thisLock)
                        _redundantStatusMessageExpected = true;
                    return calibrationCheck.ToSerializedString(ConcreteConfig);
                case MercuryRtCheckCalibrationResult calibrationCheckResult:
                    return AppendCommandOk(calibrationCheckResult.ToSerializedString());
                // Any object type without a case here is a protocol error, not a null result.
                default:
                    throw CreateException(MercuryRtStatusCode.Error, $"Received message object type {serializationMessage.Object.GetType().Name} " +
                        "which is unknown by this protocol.");
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        ///     Creates a new protocol exception with given code and messasge.
        /// </summary>
        /// <param name="code">The protocol status code.</param>
        /// <param name="message">The message to be noted within this exception.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="message" /> parameter is null.</exception>
        /// <returns>Instance of CommunicationException.</returns>
        [PureAttribute]
        private static CommunicationException CreateException(MercuryRtStatusCode code, [NotNull] string message)
        {
            // The MercuryRT code is converted into the generic status code carried by
            // CommunicationException.
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            return new CommunicationException(null, code.ToStatusCode(), message);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Creates a message from given tokenized parts in a string.
        /// </summary>
        /// <param name="messageName">Name of the message.</param>
        /// <param name="par0Str">The parameter 0 string.</param>
        /// <param name="par1Str">The parameter 1 string.</param>
        /// <param name="par2Str">The parameter 2 string.</param>
        /// <param name="par3Str">The parameter 3 string.</param>
        /// <param name="par4Str">The parameter 4 string.</param>
        /// <returns>An object to MercuryRT protocol mapping.</returns>
        [AssertionMethod]
        [CanBeNull]
        private object TryCreateMessageFromStrings([NotNull] string messageName, [CanBeNull] string par0Str,[CanBeNull] string par1Str, 
            [CanBeNull] string par2Str, [CanBeNull] string par3Str, [CanBeNull] string par4Str)
        {
            // The parameter names are shifted relative to the tokens: messageName is token 0,
            // par0Str is token 1, and so on up to par4Str as token 5.
            if (messageName == null)
                throw new ArgumentNullException(nameof(messageName));

            // Test status messages.
            var statusCode = messageName.TryConvertSerializedStringToCode();
            // While a listing is pending, every non-status line counts as a project name, and the
            // first status line ends the listing whatever its code is. After LISTPROJECTS, the
            // lines "ProjA" and "ProjB" each return null, and the status line that follows returns
            // a list holding both names.
            lock (_thisLock)
            {
                if (_expectedListedProjects != null)
                // We process listed projects differently since they may be returned by two types of status messages (END or ERROR).
                {
                    if (statusCode == null)
                    {
                        _expectedListedProjects.ProjectNames.Add(messageName);
                        return null;
                    }
                    var returnProjects = _expectedListedProjects;
                    _expectedListedProjects = null;
                    return returnProjects;
                }
            }
            // A status line outside a listing becomes StatusData, unless a redundant status is
            // expected, in which case it is consumed once and null is returned.
            if (statusCode != null )
            {
                lock (_thisLock)
                {
                    if (_redundantStatusMessageExpected)
                    {
                        _redundantStatusMessageExpected = false;
                        return null;
                    }
                }
                return statusCode.GetValueOrDefault().ToStatusData();
            }
            
            // Test commands to be sent from server.
            var request = TryCreateCommandFromStrings(messageName, par0Str, par1Str, par2Str);
            // Client commands are tried before the server message names, so a command name never
            // reaches the switch below.
            if (request != null)
                return request;

            // Test other messages to be sent from server.
            switch (messageName)
            {
                // Messages a server receives or a client gets back; each parser that returns null
                // for bad parameters is turned into an Error exception.
                case MercuryRtListProjects.MessageName:
                    return new MercuryRtListProjects(par0Str);
                case "GETVALS":
                    return new MercuryRtRequestValues();
                case "GETLAST":
                    return new MercuryRtRequestLastComputedValues();
                case MercuryRtCheckCalibration.MessageName:
                    // Needs an ID, a sample type of ROUND or FLAT, and two numbers, with an
                    // optional fifth value for the minimum gradient.
                    return MercuryRtCheckCalibration.TryCreateFromParameter(ConcreteConfig, par0Str, par1Str, par2Str, par3Str, par4Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The check calibration query has invalid parameter(s).");
                case MercuryRtCheckCalibrationResult.MessageName:
                    return MercuryRtCheckCalibrationResult.TryCreateFromParameters(par0Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The check calibration response has invalid format.");
                // Receiving STOPPED also drops the real-time subscription, which mirrors the
                // outgoing case in MapMessageToString.
                case "STOPPED":
                    lock(_thisLock)
                        _eventSubscriber?.UnSubscribeServerEvent<MercuryRtRealTimeValuesNotification>();
                    return new MercuryRtMeasuringStopped();
                case "LOADED":
                    return new MercuryRtProjectLoaded();
                // Only the first token is parsed as a value line. A FormatException is reported as
                // an unknown command, while other exceptions, such as a missing prefix raised by
                // the value parsers, propagate unchanged.
                default:
                    // Test message serialised directly without command.
                    try
                    {
                        return ParseStringToValues(messageName);
                    }
                    catch (FormatException)
                    {
                        throw CreateException(MercuryRtStatusCode.Unknown, $"Command {messageName} is unknown by this protocol.");
                    }
            }
        }

        /// <summary>
        /// Returns null for names it does not know, so the caller keeps searching. A known name
        /// with unusable parameters throws an Error exception instead.
        /// </summary>
        [AssertionMethod]
        [CanBeNull]
        private MediatR.IRequest TryCreateCommandFromStrings([NotNull] string messageName, [CanBeNull]string par0Str,
            [CanBeNull] string par1Str, [CanBeNull] string par2Str)
        {
            if (messageName == null )
                throw new ArgumentNullException(nameof(messageName));
            switch (messageName)
            {
                case "LOAD":
                    return par0Str != null ? new MercuryRtLoadProject(par0Str)
                        : throw CreateException(MercuryRtStatusCode.Error, "The load project command is missing project path.");
                case "LOADFORDISTANCE":
                    return MercuryRtLoadProjectForThicknessOrDistance.TryCreateFromParameter<MercuryRtLoadProjectForDistance>(ConcreteConfig, par0Str, par1Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The load project for distance command has invalid parameter(s).");
                case "LOADFORTHICKNESS":
                    return MercuryRtLoadProjectForThicknessOrDistance.TryCreateFromParameter<MercuryRtLoadProjectForThickness>(ConcreteConfig, par0Str, par1Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The load project for thickness command has invalid parameter(s).");
                case "LOADFORDIAMETER":
                    return MercuryRtLoadProjectForThicknessOrDistance.TryCreateFromParameter<MercuryRtLoadProjectForDiameter>(ConcreteConfig, par0Str, par1Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The load project for diameter command has invalid parameter(s).");
                // A START that asks for notifications resubscribes real-time values, so their
                // lines are delivered after measuring begins.
                case "START":
                    var startMeasuring = MercuryRtStartMeasuring.TryCreateFromParameter(par0Str);
                    if (startMeasuring == null)
                        throw CreateException(MercuryRtStatusCode.Error, "The start measuring command is has unknown parameter.");
                    if (startMeasuring.NotificationsSent)
                        lock(_thisLock)
                            _eventSubscriber?.ReSubscribeServerEvent<MercuryRtRealTimeValuesNotification>();
                    return startMeasuring;
                case "RECOMPUTE":
                    return new MercuryRtRecompute();
                case "STOP":
                    return new MercuryRtStopMeasuring();
                case "GETVIDEO":
                    return MercuryRtSaveVideo.TryCreateFromParameters(par0Str, par1Str, par2Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The save video command has invalid parameter(s).");
                case "EXPORT":
                    return par0Str != null ? new MercuryRtExportComputedData(par0Str)
                        : throw CreateException(MercuryRtStatusCode.Error, "The export data command is missing export path.");
                case "DETECT":
                    return new MercuryRtDetectMarkers();
                case "CLEAR":
                    return new MercuryRtClearProbes();
                case "RESETPROBES":
                    return new MercuryRtResetProbes();
                case "SETLENGTH":
                    return MercuryRtSetLengthOrWidth.TryCreateFromParameters<MercuryRtSetLength>(ConcreteConfig, par0Str,
                               par1Str) ?? throw CreateException(MercuryRtStatusCode.Error, "The set length command has invalid parameter(s).");
                case "SETTOTALLENGTH":
                    return MercuryRtSetLengthOrWidth.TryCreateFromParameters<MercuryRtSetTotalLength>(ConcreteConfig, par0Str, par1Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The set total length command has invalid parameter(s).");
                case "SETWIDTH":
                    return MercuryRtSetLengthOrWidth.TryCreateFromParameters<MercuryRtSetWidth>(ConcreteConfig, par0Str, par1Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The set width command has invalid parameter(s).");
                case "SETTHICKNESS":
                    return MercuryRtSetThicknessOrDistance.TryCreateFromParameters<MercuryRtSetThickness>(ConcreteConfig, par0Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The set thickness command has invalid parameter(s).");
                case "SETDIAMETER":
                    return MercuryRtSetThicknessOrDistance.TryCreateFromParameters<MercuryRtSetDiameter>(ConcreteConfig, par0Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The set diameter command has invalid parameter(s).");
                case "SETDISTANCE":
                    return MercuryRtSetThicknessOrDistance.TryCreateFromParameters<MercuryRtSetDistance>(ConcreteConfig, par0Str) ??
                           throw CreateException(MercuryRtStatusCode.Error, "The set distance command has invalid parameter(s).");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Serializes commands for sending. Commands that carry numbers get the configuration for
        /// value formatting, while fixed commands map to their bare keyword.
        /// </summary>
        [AssertionMethod]
        [NotNull]
        private string MapCommandToString([NotNull] IRequest command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            switch (command)
            {
                case MercuryRtLoadProject loadProject:
                    return loadProject.ToSerializedString();
                case MercuryRtLoadProjectForDistance projectForDistance:
                    return projectForDistance.ToSerializedString(ConcreteConfig);
                case MercuryRtLoadProjectForThickness projectForThickness:
                    return projectForThickness.ToSerializedString(ConcreteConfig);
                case MercuryRtLoadProjectForDiameter projectForDiameter:
                    return projectForDiameter.ToSerializedString(ConcreteConfig);
                // Same resubscription as on the receiving side, so both ends enable real-time
                // notifications when START requests them.
                case MercuryRtStartMeasuring startMeasuring:
                    if (startMeasuring.NotificationsSent)
                        lock(_thisLock)
                            _eventSubscriber?.ReSubscribeServerEvent<MercuryRtRealTimeValuesNotification>();
                    return startMeasuring.ToSerializedString();
                case MercuryRtRecompute _:
                    return "RECOMPUTE";
                case MercuryRtStopMeasuring _:
                    return "STOP";
                case MercuryRtSaveVideo saveVideo:
                    return saveVideo.ToSerializedString(ConcreteConfig);
                case MercuryRtExportComputedData exportComputedData:
                    return exportComputedData.ToSerializedString();
                case MercuryRtDetectMarkers _:
                    return "DETECT";
                case MercuryRtClearProbes _:
                    return "CLEAR";
                case MercuryRtResetProbes _:
                    return "RESETPROBES";
                case MercuryRtSetLength setLength:
                    return setLength.ToSerializedString(ConcreteConfig);
                case MercuryRtSetTotalLength setTotalLength:
                    return setTotalLength.ToSerializedString(ConcreteConfig);
                case MercuryRtSetWidth setWidth:
                    return setWidth.ToSerializedString(ConcreteConfig);
                case MercuryRtSetThickness setThickness:
                    return setThickness.ToSerializedString(ConcreteConfig);
                case MercuryRtSetDiameter setDiameter:
                    return setDiameter.ToSerializedString(ConcreteConfig);
                case MercuryRtSetDistance setDistance:
                    return setDistance.ToSerializedString(ConcreteConfig);
            }
            // Reached only when no case matched, since every case returns.
            throw CreateException(MercuryRtStatusCode.Error, $"String mapping is not defined for command {command.GetType().Name}.");
        }

        /// <summary>
        ///     Maps the string of values to a message.
        /// </summary>
        /// <param name="messageString">The message string.</param>
        /// <returns>Mapped message.</returns>
        [AssertionMethod]
        [NotNull]
        private object ParseStringToValues([NotNull] string messageString)
        {
            // Which type is produced depends only on the expectation flag, not on the line's
            // content.
            if (messageString == null)
                throw new ArgumentNullException(nameof(messageString));
            lock (_thisLock)
            {
                // For example, after GETVALS is sent, the flag is set, so the values line becomes
                // computed values. The flags then swap, so the trailing status line returns null.
                // If the creation throws, the flags are left unchanged.
                if (_computedValuesExpected)
                {
                    var values = MercuryRtComputedValues.CreateFromSerializedString(messageString, ConcreteConfig);
                    _computedValuesExpected = false;
                    _redundantStatusMessageExpected = true;
                    return values;
                }
                // With no computed values pending, any value line is taken as a real-time
                // notification.
                return MercuryRtRealTimeValuesNotification.CreateFromSerializedString(messageString, ConcreteConfig);
            }
        }

        /// <summary>
        /// Appends the OK status code so that a reply carries its own success status.
        /// </summary>
        [PureAttribute]
        [NotNull]
        private string AppendCommandOk([NotNull] string serializedMessage)
        {
            if (serializedMessage == null)
                throw new ArgumentNullException(nameof(serializedMessage));
            // Either OK is appended directly, or the delimiter and then OK are. "1.5;2.5" with
            // delimiter ";" becomes "1.5;2.5;" followed by OK; "A;" gets OK with no extra
            // delimiter; an empty string becomes OK alone.
            string delimiterStr = ConcreteConfig.GetTextMessageDelimiterAsString();
            string okStr = MercuryRtStatusCode.Ok.ToSerializedString();
            // A) shorted form: Contains part/s, all of them can be converted to double and ends with the partition char and OK string appended.
            // B) long form: Contains no parts and ends with exactly the OK string.
            return string.IsNullOrEmpty(serializedMessage) || serializedMessage.EndsWith(delimiterStr) ? 
                serializedMessage + okStr : serializedMessage + delimiterStr + okStr;
        }

        #endregion
    }
}
