/*
 * Requests that load a project together with one numeric value: distance to the loading axis,
 * thickness or diameter. The shared abstract base stores the path and the value, serializes them
 * as name, value and path, and builds a concrete request from two parsed parameters. Each subclass
 * only supplies its message name and exposes it, with the shared two-parameter limit, through
 * IMercuryRtNamedMessage. MercuryRtConfiguration produces and parses the value text, so the
 * value's format depends on that configuration.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.MercuryRt
{
    public class MercuryRtLoadProjectForDistance : MercuryRtLoadProjectForThicknessOrDistance, IMercuryRtNamedMessage
    {
        internal const string MessageName = "LOADFORDISTANCE";

        /// <summary>
        /// Feeds the base class serializer, so the subclass's own name leads the serialized string.
        /// </summary>
        protected override string InstanceMessageName => MessageName;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        public MercuryRtLoadProjectForDistance([NotNull] string projectPath, double distanceToLoadingAxis)
            :base(projectPath, distanceToLoadingAxis)
        {
        }

        private MercuryRtLoadProjectForDistance()
            : this("Dummy", 0)
        {
        }
    }

    public class MercuryRtLoadProjectForThickness : MercuryRtLoadProjectForThicknessOrDistance, IMercuryRtNamedMessage
    {
        internal const string MessageName = "LOADFORTHICKNESS";

        protected override string InstanceMessageName => MessageName;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        public MercuryRtLoadProjectForThickness([NotNull] string projectPath, double thickness)
            : base(projectPath, thickness)
        {
        }

        private MercuryRtLoadProjectForThickness()
            : this("Dummy", 0)
        {
        }
    }

    public class MercuryRtLoadProjectForDiameter : MercuryRtLoadProjectForThicknessOrDistance, IMercuryRtNamedMessage
    {
        internal const string MessageName = "LOADFORDIAMETER";

        protected override string InstanceMessageName => MessageName;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        public MercuryRtLoadProjectForDiameter([NotNull] string projectPath, double diameter)
            : base(projectPath, diameter)
        {
        }

        private MercuryRtLoadProjectForDiameter()
            : this("Dummy", 0)
        {
        }
    }

    public abstract class MercuryRtLoadProjectForThicknessOrDistance : IRequest
    {
        /// <summary>
        /// Supplied by each subclass; ToSerializedString writes it first.
        /// </summary>
        protected abstract string InstanceMessageName { get; }

        /// <summary>
        /// Two parameters, the value and the project path, shared by all three subclasses.
        /// </summary>
        internal const int MaxParamCount = 2;

        public string ProjectPath { get; }
        public double Value { get; }

        protected MercuryRtLoadProjectForThicknessOrDistance([NotNull] string projectPath, double value)
        {
            ProjectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
            Value = value;
        }

        [Pure]
        internal string ToSerializedString(MercuryRtConfiguration configuration)
        {
            // The output is name, space, value, space, path, e.g. LOADFORTHICKNESS, then the
            // configured text of the value, then the path. The value comes before the path,
            // matching the parameter order TryCreateFromParameter reads.
            var sb = new StringBuilder(InstanceMessageName);
            sb.Append(" ");
            sb.Append(configuration.ValueToString(Value));
            sb.Append(" ");
            sb.Append(ProjectPath);

            return sb.ToString();
        }

        internal static MercuryRtLoadProjectForThicknessOrDistance? TryCreateFromParameter<TMessage>([NotNull] MercuryRtConfiguration config, string? par0Str, string? par1Str)
            where TMessage : MercuryRtLoadProjectForThicknessOrDistance
        {
            var par0 = par0Str;
            var par1 = par1Str;

            // Both parameters are required; if either is missing the result is null rather than an
            // exception.
            if (par0 == null || par1 == null)
                return null;

            double? value;

            try
            {
                // par0 is the value and par1 the project path. A FormatException and a null result
                // from StringToValue both end the parse with null.
                value = config.StringToValue(par0);
            }
            catch (FormatException)
            {
                return null;
            }

            if (value == null)
                return null;

            // The concrete type is chosen by exact comparison with TMessage, so any type not
            // listed here gets NotSupportedException even if it derives from the base.
            if (typeof(TMessage) == typeof(MercuryRtLoadProjectForDistance))
            {
                return new MercuryRtLoadProjectForDistance(par1, value.Value);
            }
            if (typeof(TMessage) == typeof(MercuryRtLoadProjectForThickness))
            {
                return new MercuryRtLoadProjectForThickness(par1, value.Value);
            }
            if (typeof(TMessage) == typeof(MercuryRtLoadProjectForDiameter))
            {
                return new MercuryRtLoadProjectForDiameter(par1, value.Value);
            }

            throw new NotSupportedException("Type " + typeof(TMessage).Name + " not supported.");
        }
    }
}
