/*
 * Command that sets the output mode and is written as "SDM" plus the mode number, so Differential
 * becomes "SDM 1".
 */
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenSetOutputMode : IRequest, IPulseGenSerializableMessage
    {
        internal const string MessageName = "SDM";

        public PulseGenSetOutputMode(int outputModeNumber)
        {
            // The cast accepts any integer, including ones outside the named modes.
            OutputMode = (PulseGenOutputMode)outputModeNumber;
        }

        public PulseGenOutputMode OutputMode { get; }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return $"{MessageName} {(int)OutputMode}";
        }
    }
}
