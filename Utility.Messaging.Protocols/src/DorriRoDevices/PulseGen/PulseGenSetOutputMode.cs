/*
 * Represents the command that sets the output mode. It is written as "SDM <mode number>" and
 * rebuilt from a received parameter.
 */
using Utility.Messaging.Protocols.PulseGen;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to set the output mode of the PulseGen device.</summary>
    public class PulseGenSetOutputMode : IXSightMessage, IRequest
    {
        internal const string MessageName = "SDM";

        /// <summary>Message constructor.</summary>
        public PulseGenSetOutputMode(PulseGenOutputMode outputMode)
        {
            OutputMode = outputMode;
        }

        /// <summary>Mode to be set.</summary>
        public PulseGenOutputMode OutputMode { get; }

        internal static PulseGenSetOutputMode FromParsedParameter(string parameter)
        {
            // For example, parameter "2" becomes 2, which must then be a declared
            // PulseGenOutputMode member. A non-integer or undeclared value throws a Nok
            // CommunicationException.
            var parameterNumber = DorriRoIntCodec.Decode(parameter);
            return new PulseGenSetOutputMode(DorriRoEnumCodec.Decode<PulseGenOutputMode>(parameterNumber));
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // The enum is written as its number; for example, mode 1 gives "SDM 1".
            return $"{MessageName} {(int)OutputMode}";
        }
    }
}
