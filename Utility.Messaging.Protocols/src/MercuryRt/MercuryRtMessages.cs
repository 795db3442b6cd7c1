using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Processors;
using Utility.Messaging.Protocols.Generic;
using Utility.QueueableRequest;

namespace Utility.Messaging.Protocols.MercuryRt
{
    /// <summary>
    ///     Requests computed and unprocessed data.
    /// </summary>
    public class MercuryRtRequestValues : ISkippableRequest<MercuryRtComputedValues>, IMercuryRtNamedMessage
    {
        internal const string MessageName = "GETVALS";
        /// <summary>
        /// Shared with the mapper, which uses the literal "GETVALS" in its own switch, so both must
        /// stay equal.
        /// </summary>
        const int MaxParamCount = 0;
        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        /// <inheritdoc />
        public bool CanSkipQueue => true;
    }

    /// <summary>
    ///     Requests last computed values.
    /// </summary>
    public class MercuryRtRequestLastComputedValues : ISkippableRequest<MercuryRtComputedValues>, IMercuryRtNamedMessage
    {
        internal const string MessageName = "GETLAST";
        const int MaxParamCount = 0;
        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        /// <inheritdoc />
        public bool CanSkipQueue => true;
    }

    /// <summary>
    ///     Computed values from the server.
    /// </summary>
    public class MercuryRtComputedValues: GenericValues
    {
        // Null could be not returned if the serialization is invalid. 
        [PureAttribute,NotNull]
        public static MercuryRtComputedValues CreateFromSerializedString([NotNull] string stringRepresentation,
            [NotNull]MercuryRtConfiguration config)
        {
            // A null result means the configured prefix was missing; a value that cannot be parsed
            // surfaces as FormatException, which the mapper relies on.
            var valuesAfterPrefix = config.StringWithPrefixToValues(stringRepresentation);
            if (valuesAfterPrefix == null) 
                throw new InvalidOperationException($"The MRT Protocol is configured with prefix '{config.MessagePrefix}'. " +
                                                    $"The received message '{stringRepresentation}' did not contain such prefix.");
            var retVal = new MercuryRtComputedValues();
            retVal.Values.AddRange(valuesAfterPrefix);
            return retVal;
        }
    }

    /// <summary>
    ///     Request to list projects present at server.
    /// </summary>
    public class MercuryRtListProjects : IRequest<MercuryRtListedProjects>, IMercuryRtNamedMessage
    {
        internal const string MessageName = "LISTPROJECTS";
        const int MaxParamCount = 1;
        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        /// <summary>
        ///     The search path.
        /// </summary>
        [NotNull]
        public string Path { get; }

        /// <summary>
        ///      Constructor to be used by client.
        ///     Constructs an instance of <see cref="MercuryRtListProjects" /> with given search parameters.
        /// </summary>
        /// <param name="path">The search root.</param>
        public MercuryRtListProjects([CanBeNull]string path)
        {
            Path = path;
        }

        /// <summary>
        /// A parameterless constructor for serializers; it leaves Path null despite the NotNull
        /// annotation.
        /// </summary>
        private MercuryRtListProjects()
        {
        }

        internal string ToSerializedString()
        {
            // A null Path produces a trailing space ("LISTPROJECTS "); tokenizing that yields only
            // the name, and the parsed Path is null again.
            return MessageName + " " + Path;
        }
    }

    /// <summary>
    ///     Contains names of projects listed by the server.
    /// </summary>
    public class MercuryRtListedProjects
    {
        /// <summary>
        ///     Returns names of projects listed by the server.
        /// </summary>
        [NotNull]
        public IList<string> ProjectNames => _projectNames;
        [NotNull] readonly List<string> _projectNames = new List<string>();

        /// <summary>
        ///     Constructs an instance of given project names.
        /// </summary>
        /// <param name="projectNames">The sequence of names.</param>
        public MercuryRtListedProjects(IEnumerable<string> projectNames)
        {
            if (projectNames == null) 
                throw new ArgumentNullException(nameof(projectNames));
            _projectNames.AddRange(projectNames);
        }

        /// <summary>
        /// Used by the mapper to start an empty collector when a listing is requested.
        /// </summary>
        internal MercuryRtListedProjects(){}

        /// <inheritdoc />
        public override string ToString()
        {
            return "MercuryRt Projects: " + 
                   string.Join(" ", ProjectNames);
        }

        /// <summary>
        ///     Constructs List projects command serializiation.
        /// </summary>
        /// <returns>The string format of the command.</returns>
        [PureAttribute]
        internal string ToSerializedString([NotNull]MercuryRtConfiguration config)
        {
            if (config == null) 
                throw new ArgumentNullException(nameof(config));

            var sb = new StringBuilder();
            foreach (var projectName in ProjectNames)
            {
                sb.Append(projectName);
                // Each name is followed by the delimiter, including the last one, so
                // AppendCommandOk adds OK with no extra delimiter. An empty list serializes to "".
                sb.Append(config.GetTextMessageDelimiterAsString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    ///      Checks a line with given line parameters.
    /// </summary>
    public class MercuryRtCheckCalibration : IRequest<MercuryRtCheckCalibrationResult>, IMercuryRtNamedMessage
    {
        #region Public Properties

        /// <summary>
        /// The mapper matches this constant when parsing, while serializing writes it first, so the
        /// two forms stay in sync.
        /// </summary>
        internal const string MessageName = "CHECKCALIB";

        /// <inheritdoc />
        string IMercuryRtNamedMessage.MessageName => MessageName;

        private const string RoundSampleTypeName = "ROUND";
        private const string FlatSampleTypeName = "FLAT";
        private const int MaxParamCount = 5;

        /// <inheritdoc />
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        /// <summary>
        ///     The user ID.
        /// </summary>
        [NotNull]
        public string CalibrationId { get; }
        /// <summary>
        ///     True if the sample type is round (i.e. wire). False if the sample Type is flat (i.e. strip).
        /// </summary>
        public bool IsRoundSampleType { get; }
        /// <summary>
        ///     The diameter or thickness in milimeters.
        ///     Diameter is relevant only in case the sample Type is round.
        ///     Thickness is relevant only in case the IsRoundSampleType is false.
        /// </summary>
        public double SampleDiameterOrThickness { get; }
        /// <summary>
        ///     Line spacing in image axis direction (longitudinal) in milimeters.
        /// </summary>
        public double LineSpacing { get; }
        /// <summary>
        ///     Optional minimum allowed gradient value.
        /// </summary>
        public double? MinGradient { get; }
        
        #endregion

        #region Public Constructors

        /// <summary>
        ///      Constructs an instance of Check calibration request with given parameters.
        /// </summary>
        /// <param name="calibrationId">The user ID.</param>
        /// <param name="isRoundSampleType">True if the sample type is round (i.e. wire). False if the sample Type is 
        ///     flat (i.e. strip).</param>
        /// <param name="diameterOrThickness">The diameter or thickness in milimeters.
        ///     Diameter is relevant only in case the sample Type is round.
        ///     Thickness is relevant only in case the IsRoundSampleType is false.</param>
        /// <param name="lineSpacing">Line spacing in image axis direction (longitudinal) in milimeters.</param>
        /// <param name="minGradient">Optional minimum allowed gradient value.</param>
        public MercuryRtCheckCalibration([NotNull]string calibrationId, bool isRoundSampleType,
            double diameterOrThickness, double lineSpacing, double? minGradient)
        {
            CalibrationId = calibrationId;
            IsRoundSampleType = isRoundSampleType;
            SampleDiameterOrThickness = diameterOrThickness;
            LineSpacing = lineSpacing;
            MinGradient = minGradient;
        }
     
        [UsedImplicitly]
        private MercuryRtCheckCalibration()
        {
            // Only a placeholder so that the NotNull property holds when a serializer builds the
            // object through this constructor.
            CalibrationId = "foo";
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override string ToString()
        {
            return $"Calibration ID = '{CalibrationId}', IsRoundSampleType = '{IsRoundSampleType}', " +
                   $"DiameterOrThickness = '{SampleDiameterOrThickness}', LineSpacing = '{LineSpacing}', " +
                   $"MinGradient = '{MinGradient}'";
        }

        #endregion

        #region Internal Methods

        /// <summary>
        ///     Serializes this command to string.
        /// </summary>
        /// <param name="configuration">A configuration.</param>
        /// <returns>The string.</returns>
        [PureAttribute]
        internal string ToSerializedString([NotNull]MercuryRtConfiguration configuration)
        {
            var sb = new StringBuilder(MessageName);
            sb.Append(" ");
            sb.Append(CalibrationId);
            sb.Append(" ");
            sb.Append(SampleTypeToStr(IsRoundSampleType));
            sb.Append(" ");
            sb.Append(configuration.ValueToString(SampleDiameterOrThickness));
            sb.Append(" ");
            sb.Append(configuration.ValueToString(LineSpacing));

            // MinGradient is written only when present, so a parsed message has four or five
            // parameters.
            if (MinGradient.HasValue)
            {
                sb.Append(" ");
                sb.Append(configuration.ValueToString(MinGradient.Value));
            }

            return sb.ToString();
        }

        #endregion

        #region Private Methods

        [PureAttribute]
        internal static string SampleTypeToStr(bool isRoundSampleType)
        {
            return isRoundSampleType ? RoundSampleTypeName : FlatSampleTypeName;
        }

        internal static bool? StrToIsRoundSampleType(string sampleTypeName)
        {
            // Matching is exact and case-sensitive; anything other than "ROUND" or "FLAT",
            // including null, is rejected.
            if (sampleTypeName != RoundSampleTypeName && sampleTypeName != FlatSampleTypeName)
                return null;
            return sampleTypeName == RoundSampleTypeName;
        }

        internal static MercuryRtCheckCalibration TryCreateFromParameter([NotNull] MercuryRtConfiguration config,
            [CanBeNull] string par0Str, [CanBeNull] string par1Str,  [CanBeNull] string par2Str, [CanBeNull] string par3Str,
            [CanBeNull] string par4Str)
        {
            // Calibration ID.
            if (par0Str == null || par2Str == null || par3Str == null)
            {
                return null;
            }

            var isRoundSampleType = StrToIsRoundSampleType(par1Str);

            double? diameterOrThickness;
            double? lineSpacing;
            double? minGradient = null;
            try
            {
                // A conversion can fail either by throwing FormatException or by returning null;
                // both lead to a null result.
                diameterOrThickness = config.StringToValue(par2Str);
                lineSpacing = config.StringToValue(par3Str);
                if (par4Str != null)
                    minGradient = config.StringToValue(par4Str);
            }
            catch (FormatException)
            {
                return null;
            }

            // Conversion checks.
            if (!isRoundSampleType.HasValue || !diameterOrThickness.HasValue || !lineSpacing.HasValue)
            {
                return null;
            }

            return new MercuryRtCheckCalibration(par0Str, isRoundSampleType.Value, diameterOrThickness.Value,
                lineSpacing.Value, minGradient);
        }
        #endregion
    }

    /// <summary>
    ///     The result of the check calibration.
    /// </summary>
    public class MercuryRtCheckCalibrationResult
    {
        internal const string MessageName = "CHECKCALIBRESULT";
        #region Public Properties
        /// <summary>
        ///      A resulting amount of detected lines.
        /// </summary>
        public int DetectedLineCount { get; }

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Creates a new instance of check calibration with given line count.
        /// </summary>
        /// <param name="detectedLineCount">Numbers of lines.</param>
        public MercuryRtCheckCalibrationResult(int detectedLineCount)
        {
            DetectedLineCount = detectedLineCount;
        }

        #endregion

        #region Internal Methods

        internal string ToSerializedString()
        {
            return $"{MessageName} {DetectedLineCount}";
        }

        internal static MercuryRtCheckCalibrationResult TryCreateFromParameters([CanBeNull]string par0Str)
        {
            // A null or non-integer count gives null, which the mapper reports as an invalid
            // format.
            if (!int.TryParse(par0Str, out var lineCount))
            {
                return null;
            }

            return new MercuryRtCheckCalibrationResult(lineCount);
        }

        #endregion
    }

    /// <summary>
    ///     Measuring stopped message.
    /// </summary>
    public class MercuryRtMeasuringStopped : INotification, IMercuryRtNamedMessage
    {
        #region Internal Fields

        internal const string MessageName = "STOPPED";
        const int MaxParamCount = 0;

        #endregion

        #region Explicit Interface Properties

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        #endregion
    }

    /// <summary>
    ///     Project loaded message.
    /// </summary>
    public class MercuryRtProjectLoaded : INotification, IMercuryRtNamedMessage
    {
        #region Internal Fields

        internal const string MessageName = "LOADED";
        const int MaxParamCount = 0;

        #endregion

        #region Explicit Interface Properties

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        #endregion
    }

    /// <summary>
    ///     Periodically notifies about real-time values.
    /// </summary>
    public class MercuryRtRealTimeValuesNotification : GenericValues, INotification, IBackgroundNotification
    {
        // Null could be not returned if the serialization is invalid. 
        [PureAttribute,NotNull]
        public static MercuryRtRealTimeValuesNotification CreateFromSerializedString([NotNull] string stringRepresentation,
            [NotNull]MercuryRtConfiguration config)
        {
            // Same format as computed values; only the mapper's pending-request flag decides which
            // of the two types a line becomes.
            var valuesAfterPrefix = config.StringWithPrefixToValues(stringRepresentation);
            if (valuesAfterPrefix == null) 
                throw new InvalidOperationException($"The MRT Protocol is configured with prefix '{config.MessagePrefix}'. " +
                                                    $"The received message '{stringRepresentation}' did not contain such prefix.");
            var retVal = new MercuryRtRealTimeValuesNotification();
            retVal.Values.AddRange(valuesAfterPrefix);
            return retVal;
        }
    }
}
