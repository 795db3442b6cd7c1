/*
 * Represents the command that sets the trigger mode. It is written as "STF <mode number>" and
 * rebuilt from a received parameter.
 */
using Utility.Messaging.Protocols.PulseGen;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to set the trigger mode of the PulseGen device.</summary>
    public class PulseGenSetTriggerMode : IXSightMessage, IRequest
    {
        internal const string MessageName = "STF";

        /// <summary>Message constructor.</summary>
        public PulseGenSetTriggerMode(PulseGenTriggerMode triggerMode)
        {
            TriggerMode = triggerMode;
        }

        /// <summary>Mode to be set.</summary>
        public PulseGenTriggerMode TriggerMode { get; }

        internal static PulseGenSetTriggerMode FromParsedParameter(string parameter)
        {
            // For example, parameter "1" becomes 1, which must then be a declared
            // PulseGenTriggerMode member. Text that is not an integer, or an undeclared number,
            // throws a Nok CommunicationException.
            var parameterNumber = DorriRoIntCodec.Decode(parameter);
            return new PulseGenSetTriggerMode(DorriRoEnumCodec.Decode<PulseGenTriggerMode>(parameterNumber));
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // The enum is written as its number; for example, mode 0 gives "STF 0".
            return $"{MessageName} {(int)TriggerMode}";
        }
    }
}
