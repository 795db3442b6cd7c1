/*
 * Defines the text commands of the MercuryRt protocol as MediatR requests, together with the
 * configuration that resolves them and splits received text into tokens. Each command exposes its
 * wire name and the most parameters it accepts through IMercuryRtNamedMessage. Commands with
 * arguments write themselves as the name followed by space-separated parameters, and they rebuild
 * themselves from positional parameter strings. Numbers in both directions go through the
 * configuration's ValueToString and StringToValue. The configuration holds a static table with one
 * instance per named command, keyed by name. It uses that table to register types with its message
 * resolver and to look up how many parameters to split off a received line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using MediatR;
using Newtonsoft.Json;
using Utility.Messaging.Common;
using Utility.Messaging.Protocols.Generic;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.MercuryRt
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtStopMeasuring : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "STOP";
        /// <summary>
        /// A count of zero makes ParseMessageString return the plain whitespace split for this
        /// name, so any extra tokens are passed through unchanged.
        /// </summary>
        private const int MaxParamCount = 0;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSaveVideo : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "GETVIDEO";
        /// <summary>
        /// Three parameters means an unquoted line is split into at most four pieces. Any text
        /// after the third space-separated token therefore stays inside the last piece, which is
        /// the path.
        /// </summary>
        private const int MaxParamCount = 3;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        // ReSharper disable once UnusedMember.Local
        private MercuryRtSaveVideo() : this(null, null, "dummy")
        {
        }

        /// <summary>
        /// Frame rate and codec may be null and are then left out of the serialized text. A null
        /// path throws, so VideoPath is non-null for every instance built here.
        /// </summary>
        public MercuryRtSaveVideo(int? framesPerSecond, [CanBeNull] string codec, [NotNull] string imagePath)
        {
            FramesPerSecond = framesPerSecond;
            Codec = codec;
            VideoPath = imagePath ?? throw new ArgumentNullException(nameof(imagePath));
        }

        [PublicAPI]
        public int? FramesPerSecond { get; }

        [PublicAPI]
        [CanBeNull]
        public string Codec { get; }

        [PublicAPI]
        [CanBeNull]
        public string VideoPath { get; }

        [Pure]
        internal string ToSerializedString(MercuryRtConfiguration configuration)
        {
            // The output is the name, then only the parts that are set, then the path. For
            // example, codec "mp4v" with path "out.avi" and no frame rate gives "GETVIDEO mp4v
            // out.avi".
            var sb = new StringBuilder(MessageName);

            if (FramesPerSecond != null)
            {
                sb.Append(" ");
                // The frame rate is formatted by the configuration rather than by int.ToString, so
                // it follows the same rules as the other numeric values.
                sb.Append(configuration.ValueToString(FramesPerSecond));
            }

            if (Codec != null)
            {
                sb.Append(" ");
                sb.Append(Codec);
            }

            // The path is written last. A path with spaces is quoted, so the parser keeps its
            // spaces whichever optional parts are present; other paths are written as they are.
            sb.Append(" ");
            sb.Append(VideoPath.Any(char.IsWhiteSpace) ? $"\"{VideoPath}\"" : VideoPath);

            return sb.ToString();
        }

        // ReSharper disable once UnusedMember.Global
        internal static MercuryRtSaveVideo TryCreateFromParameters(string par0Str, string par1Str, string par2Str)
        {
            // Parameters are assigned by how many of them are non-null, counting from the last.
            // The path is always the last parameter that is present.
            string framesPerSecondStr = null;
            string codec = null;
            string videoPath = null;

            // With three parameters each one takes its fixed position. The first must parse as an
            // integer further down, or the whole message is rejected.
            if (par2Str != null)
            {
                // Frames per second, codec and video path
                framesPerSecondStr = par0Str;
                codec = par1Str;
                videoPath = par2Str;
            }
            else if (par1Str != null)
            {
                // Either: number, image path, 
                // or: codec, image path, 
                if (int.TryParse(par0Str, out _))
                {
                    // With two parameters the first one is ambiguous. It becomes the frame rate
                    // when it parses as an int, as with ("30", "a.avi"); otherwise it is the
                    // codec, as with ("mp4v", "a.avi"). A null first parameter fails TryParse and
                    // leaves the codec null.
                    framesPerSecondStr = par0Str;
                }
                else
                {
                    codec = par0Str;
                }
                videoPath = par1Str;
            }
            else if (par0Str != null)
            {
                // Only image path (must be parameter 0)
                videoPath = par0Str;
            }

            int? framesPerSecond = null;

            // Only the three-parameter case can reach this with a non-numeric string. For example,
            // ("x", "mp4v", "a.avi") returns null here instead of treating "x" as a codec.
            if (framesPerSecondStr != null)
            {
                if (int.TryParse(framesPerSecondStr, out int val))
                {
                    framesPerSecond = val;
                }
                else
                {
                    return null;
                }
            }

            // The path is null only when all three parameters are null, so an empty GETVIDEO
            // yields no message.
            if (videoPath == null)
            {
                return null;
            }

            return new MercuryRtSaveVideo(framesPerSecond, codec, videoPath);
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtExportComputedData : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "EXPORT";
        private const int MaxParamCount = 1;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        /// <summary>
        /// Set to a non-null value by both constructors.
        /// </summary>
        public string CsvFilePath { get; }

        public MercuryRtExportComputedData([NotNull] string csvFilePath)
        {
            // A single parameter lets an unquoted path with spaces survive parsing. "EXPORT C:\a
            // b.csv" is split into two pieces, "EXPORT" and "C:\a b.csv".
            CsvFilePath = csvFilePath ?? throw new ArgumentNullException(nameof(csvFilePath));
        }

        private MercuryRtExportComputedData()
        {
            CsvFilePath = "dummy";
        }

        [Pure]
        internal string ToSerializedString()
        {
            // The path is written as it is, with no quoting, after a single space.
            return $"{MessageName} {CsvFilePath}";
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtDetectMarkers : IRequest, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Takes no parameters, like the other name-only commands below it.
        /// </summary>
        internal const string MessageName = "DETECT";
        private const int MaxParamCount = 0;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtClearProbes : IRequest, IMercuryRtNamedMessage
    {
        /// <summary>
        /// A bare command with no arguments; it is known to the parser and resolver only by its
        /// name.
        /// </summary>
        internal const string MessageName = "CLEAR";
        private const int MaxParamCount = 0;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtResetProbes : IRequest, IMercuryRtNamedMessage
    {
        /// <summary>
        /// A bare command with no arguments; it is known to the parser and resolver only by its
        /// name.
        /// </summary>
        internal const string MessageName = "RESETPROBES";
        private const int MaxParamCount = 0;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public abstract class MercuryRtSetLengthOrWidth : IRequest
    {
        /// <summary>
        /// Shared by the length and width commands, which return it through their explicit
        /// interface members. It covers one optional identifier plus the value.
        /// </summary>
        internal const int MaxParamCount = 2;

        /// <summary>
        /// At most one of scene ID and probe ID may be set. Both can be null, in which case the
        /// value is sent alone.
        /// </summary>
        protected MercuryRtSetLengthOrWidth(int? sceneId, [CanBeNull] string probeId, double value)
        {
            if (sceneId != null && probeId != null)
            {
                throw new ArgumentException("Scene ID and probe ID cannot be both specified at the same time!");
            }

            SceneId = sceneId;
            ProbeId = probeId;
            Value = value;
        }

        [PublicAPI]
        public int? SceneId { get; }

        [PublicAPI]
        [CanBeNull]
        public string ProbeId { get; }

        [PublicAPI]
        public double Value { get; }

        /// <summary>
        /// Supplies the subclass's wire name, so the shared serializer below writes SETLENGTH,
        /// SETTOTALLENGTH or SETWIDTH.
        /// </summary>
        protected abstract string InstanceMessageName { get; }

        [Pure]
        internal string ToSerializedString(MercuryRtConfiguration config)
        {
            // The constructor forbids both IDs at once, so the output has two or three tokens. For
            // example, scene 2 with value 1.5 gives "SETLENGTH 2 " followed by the configured form
            // of 1.5.
            var sb = new StringBuilder(InstanceMessageName);

            if (SceneId != null)
            {
                sb.Append(" ");
                sb.Append(SceneId);
            }

            if (ProbeId != null)
            {
                sb.Append(" ");
                sb.Append(ProbeId);
            }

            sb.Append(" ");
            sb.Append(config.ValueToString(Value));

            return sb.ToString();
        }

        // ReSharper disable once UnusedMember.Global
        internal static MercuryRtSetLengthOrWidth TryCreateFromParameters<TMessage>(
            MercuryRtConfiguration config, string par0Str, string par1Str)
            where TMessage : MercuryRtSetLengthOrWidth
        {
            // The last parameter present always holds the value, even though it is stored in
            // probeIdStr. When there are two parameters, the first one is the identifier.
            string sceneIdStr = null;
            string probeIdStr = null;

            if (par1Str != null)
            {
                sceneIdStr = par0Str;
                probeIdStr = par1Str;
            }
            else if (par0Str != null)
            {
                probeIdStr = par0Str;
            }

            // Scene ID is optional.
            int? sceneId = null;
            string probeId = null;

            if (sceneIdStr != null)
            {
                // The identifier becomes a scene ID when it parses as an int and a probe ID
                // otherwise. For example, ("3", "12.5") gives scene 3, and ("P1", "12.5") gives
                // probe "P1". Exactly one of them is set, so the constructor check cannot throw
                // from this path.
                if (int.TryParse(sceneIdStr, out int val))
                {
                    sceneId = val;
                }
                else
                {
                    // Assume it's a valid probe ID instead.
                    probeId = sceneIdStr;
                }
            }

            // For now, there are no other optional parameters, so it's safe to check this here.
            if (probeIdStr == null)
            {
                // This is reached only when both parameters are null.
                return null;
            }

            double? value;

            try
            {
                // The value string is converted by the configuration. A FormatException or a null
                // result both reject the message.
                value = config.StringToValue(probeIdStr);
            }
            catch (FormatException)
            {
                // Not a valid double
                return null;
            }

            if (value == null)
            {
                // Undefined value
                return null;
            }

            // The concrete type is chosen from the type argument. A subclass missing from this
            // list throws NotSupportedException instead of returning null.
            if (typeof(TMessage) == typeof(MercuryRtSetLength))
            {
                return new MercuryRtSetLength(sceneId, probeId, value.Value);
            }

            if (typeof(TMessage) == typeof(MercuryRtSetTotalLength))
            {
                return new MercuryRtSetTotalLength(sceneId, probeId, value.Value);
            }

            if (typeof(TMessage) == typeof(MercuryRtSetWidth))
            {
                return new MercuryRtSetWidth(sceneId, probeId, value.Value);
            }

            throw new NotSupportedException("Type " + typeof(TMessage).Name + " not supported.");
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetLength : MercuryRtSetLengthOrWidth, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the length command. Parsing, serialization and the parameter limit all
        /// come from the base class.
        /// </summary>
        internal const string MessageName = "SETLENGTH";

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        private MercuryRtSetLength() : this(null, null, 0)
        {
        }

        public MercuryRtSetLength(int? sceneId, [CanBeNull] string probeId, double value)
            : base(sceneId, probeId, value)
        {
        }

        protected override string InstanceMessageName => MessageName;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetTotalLength : MercuryRtSetLengthOrWidth, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the total-length command. It shares parsing, serialization and the
        /// two-parameter limit with SETLENGTH and SETWIDTH.
        /// </summary>
        internal const string MessageName = "SETTOTALLENGTH";

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        private MercuryRtSetTotalLength() : this(null, null, 0)
        {
        }

        public MercuryRtSetTotalLength(int? sceneId, [CanBeNull] string probeId, double value)
            : base(sceneId, probeId, value)
        {
        }

        protected override string InstanceMessageName => MessageName;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetWidth : MercuryRtSetLengthOrWidth, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the width command. It shares parsing, serialization and the two-parameter
        /// limit with the length commands.
        /// </summary>
        internal const string MessageName = "SETWIDTH";

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        private MercuryRtSetWidth() : this(null, null, 0)
        {
        }

        public MercuryRtSetWidth(int? sceneId, [CanBeNull] string probeId, double value)
            : base(sceneId, probeId, value)
        {
        }

        protected override string InstanceMessageName => MessageName;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public abstract class MercuryRtSetThicknessOrDistance : IRequest
    {
        /// <summary>
        /// The thickness, diameter and distance commands take exactly one parameter, the value.
        /// </summary>
        internal const int MaxParamCount = 1;

        protected MercuryRtSetThicknessOrDistance(double value)
        {
            Value = value;
        }

        public double Value { get; }

        protected abstract string InstanceMessageName { get; }

        [Pure]
        internal string ToSerializedString(MercuryRtConfiguration config)
        {
            // Always two tokens, for example "SETDISTANCE " followed by the configured form of the
            // value.
            var sb = new StringBuilder(InstanceMessageName);
            sb.Append(" ");
            sb.Append(config.ValueToString(Value));

            return sb.ToString();
        }

        // ReSharper disable once UnusedMember.Global
        internal static MercuryRtSetThicknessOrDistance TryCreateFromParameters<TMessage>(
            MercuryRtConfiguration config, string par0Str)
            where TMessage : MercuryRtSetThicknessOrDistance
        {
            // A missing value rejects the message. The same happens when the value does not
            // convert or converts to null.
            if (par0Str == null)
            {
                return null;
            }

            double? value;

            try
            {
                value = config.StringToValue(par0Str);
            }
            catch (FormatException)
            {
                // Not a valid double
                return null;
            }

            if (value == null)
            {
                // Undefined value
                return null;
            }

            // Maps the type argument to its concrete class. Any other subclass throws
            // NotSupportedException.
            if (typeof(TMessage) == typeof(MercuryRtSetThickness))
            {
                return new MercuryRtSetThickness(value.Value);
            }

            if (typeof(TMessage) == typeof(MercuryRtSetDiameter))
            {
                return new MercuryRtSetDiameter(value.Value);
            }

            if (typeof(TMessage) == typeof(MercuryRtSetDistance))
            {
                return new MercuryRtSetDistance(value.Value);
            }

            throw new NotSupportedException("Type " + typeof(TMessage).Name + " not supported.");
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetThickness : MercuryRtSetThicknessOrDistance, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the thickness command. It takes its single value through the shared base
        /// class.
        /// </summary>
        internal const string MessageName = "SETTHICKNESS";

        // ReSharper disable once UnusedMember.Local
        private MercuryRtSetThickness() : this(0)
        {
        }

        public MercuryRtSetThickness(double value)
            : base(value)
        {
        }

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        protected override string InstanceMessageName => MessageName;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetDiameter : MercuryRtSetThicknessOrDistance, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the diameter command. It takes its single value through the shared base
        /// class.
        /// </summary>
        internal const string MessageName = "SETDIAMETER";

        // ReSharper disable once UnusedMember.Local
        private MercuryRtSetDiameter() : this(0)
        {
        }

        public MercuryRtSetDiameter(double value)
            : base(value)
        {
        }

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        protected override string InstanceMessageName => MessageName;
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class MercuryRtSetDistance : MercuryRtSetThicknessOrDistance, IMercuryRtNamedMessage
    {
        /// <summary>
        /// Wire name for the distance command. It takes its single value through the shared base
        /// class.
        /// </summary>
        internal const string MessageName = "SETDISTANCE";

        // ReSharper disable once UnusedMember.Local
        private MercuryRtSetDistance() : this(0)
        {
        }

        public MercuryRtSetDistance(double value)
            : base(value)
        {
        }

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        protected override string InstanceMessageName => MessageName;
    }

    public class MercuryRtConfiguration : GenericTextConfiguration
    {
        /// <summary>
        /// The table is built once per process from one instance of each named command, keyed by
        /// its MessageName. Only each instance's type, name and parameter count are read from it.
        /// Two commands with the same name would make ToDictionary throw during type
        /// initialization. The lookup uses the default string comparer, so it is case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, IMercuryRtNamedMessage> DefaultNamedMessagesByName =
            new IMercuryRtNamedMessage[]
                {
                new MercuryRtLoadProject(""), new MercuryRtLoadProjectForDistance("", 100),
                new MercuryRtLoadProjectForThickness("", 200), new MercuryRtLoadProjectForDiameter("", 200), new MercuryRtStartMeasuring(false),
                new MercuryRtRecompute(), new MercuryRtStopMeasuring(),
                new MercuryRtSaveVideo(null, null, ""), new MercuryRtExportComputedData(""), new MercuryRtDetectMarkers(),
                new MercuryRtClearProbes(), new MercuryRtResetProbes(),
                new MercuryRtSetLength(null, null, 0), new MercuryRtSetTotalLength(null, null, 0),
                new MercuryRtSetWidth(null, null, 0),
                new MercuryRtSetThickness(0), new MercuryRtSetDistance(0), new MercuryRtSetDiameter(0),
                new MercuryRtListProjects(""), new MercuryRtRequestValues(), new MercuryRtRequestLastComputedValues(),
                new MercuryRtCheckCalibration("", true, 15, 15, 2000.5), new MercuryRtMeasuringStopped()
                }.ToDictionary(msg => msg.MessageName);

        /// <summary>
        /// Assigned once, in the constructor.
        /// </summary>
        public override IReadOnlyMessageTypeResolver MessageResolver { get; }

        /// <summary>
        /// Space, tab and newline separate tokens. A carriage return is not in this set, so it
        /// stays inside whatever token it touches.
        /// </summary>
        private static readonly char[] WhiteSpaceSeparators = { ' ', '\t', '\n' };

        /// <summary>
        /// Messages are ASCII text ended by the exclamation-mark delimiter, and the configuration
        /// waits for a reply to each command.
        /// </summary>
        public MercuryRtConfiguration() : base(
            textEncoding: Encoding.ASCII,
            messageDelimiter: TextMessageDelimiter.ExclamationMark,
            behaviors: CommunicationResponseBehaviors.WaitForCommandReply
        )
        {
            ValueDelimiter = "|";
            UndefinedValue = string.Empty;
            DecimalPoint = true;
            // Each configuration instance gets its own resolver, filled from the shared static
            // table.
            MessageResolver = CreateMessageResolver();
        }

        /// <summary>
        /// Registers every command in the table under its wire name. It then adds two more types
        /// under their own names; because those two are not in the table, ParseMessageString
        /// applies no parameter limit to them.
        /// </summary>
        private static IMessageTypeResolver CreateMessageResolver()
        {
            var mtr = new MessageTypeResolver(false);

            foreach (IMercuryRtNamedMessage msg in DefaultNamedMessagesByName.Values)
            {
                mtr.AddMessageType(msg.GetType(), msg.MessageName);
            }

            mtr.AddMessageType(typeof(MercuryRtListedProjects), "mercuryRtListedProjects");
            mtr.AddMessageType(typeof(MercuryRtComputedValues), "mercuryRtComputedValues");

            return mtr;
        }

        /// <summary>
        /// A null name throws. A name missing from the table returns null, and so does a name that
        /// differs only in case.
        /// </summary>
        private static int? TryToGetMaxParamCountForNamedMessage(string messageName)
        {
            if (messageName == null)
            {
                throw new ArgumentNullException(nameof(messageName));
            }

            return DefaultNamedMessagesByName.TryGetValue(messageName, out IMercuryRtNamedMessage m)
                ? m.MaxParamCount
                : null;
        }

        /// <summary>
        /// Turns one received line into its name token followed by parameter tokens. Lines without
        /// quotes use the known parameter count; lines with quotes use the quotes to group text.
        /// </summary>
        internal static string[] ParseMessageString([NotNull] string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            // With no quotes the line is split on whitespace. If the first token names a known
            // command that takes parameters, the line is split again with a limit of count plus
            // one pieces. For example, "GETVIDEO 25 mp4v my file.avi" becomes "GETVIDEO", "25",
            // "mp4v" and "my file.avi".
            if (!messageString.Contains('"'))
            {
                // Optimization #1:
                // Standard splitting by spaces
                string[] stuff = messageString.Split(separator: WhiteSpaceSeparators,
                                       options: StringSplitOptions.RemoveEmptyEntries);

                // An empty or whitespace-only line yields an empty array.
                if (stuff.Length == 0)
                {
                    // Wait, what?
                    return stuff;
                }

                // Optimization #2:
                // Find out the "params count" by looking at the message type...
                var paramsCount = TryToGetMaxParamCountForNamedMessage(stuff[0]);

                // Unknown names, including the two response types, are returned fully split.
                if (paramsCount == null)
                {
                    // Unknown message, let's not mess with it.
                    return stuff;
                }

                // For commands with no parameters, any extra tokens are returned as they are
                // rather than merged.
                if (paramsCount == 0)
                {
                    // No params => let's return the whole array.
                    return stuff;
                }

                // Known message => use the count of parameters to split.
                return messageString.Split(separator: WhiteSpaceSeparators,
                                           count: paramsCount.Value + 1,
                                           options: StringSplitOptions.RemoveEmptyEntries);
            }

            // Splitting on quotes makes the even-indexed pieces fall outside quotes; those are
            // split on whitespace. The odd-indexed pieces are the quoted text and are kept whole.
            // For example, GETVIDEO 25 "C:\my video.avi" becomes "GETVIDEO", "25" and "C:\my
            // video.avi". A pair of empty quotes yields an empty token, and no parameter limit is
            // applied in this branch.
            return messageString.Split('"')
                                .Select((element, index) => index % 2 == 0
                                    ? element.Split(separator: WhiteSpaceSeparators,
                                                    options: StringSplitOptions.RemoveEmptyEntries)
                                    : new[] { element })
                                .SelectMany(element => element)
                                .ToArray();
        }
    }
}
