/*
 * Command that sets the trigger mode and is written as "STF" plus the mode number, so Falling
 * becomes "STF 1".
 */
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenSetTriggerMode : IRequest, IPulseGenSerializableMessage
    {
        internal const string MessageName = "STF";

        public PulseGenSetTriggerMode(int triggerModeNumber)
        {
            // The cast accepts any integer, including ones that name no PulseGenTriggerMode
            // member.
            TriggerMode = (PulseGenTriggerMode)triggerModeNumber;
        }

        public PulseGenTriggerMode TriggerMode { get; }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return $"{MessageName} {(int)TriggerMode}";
        }
    }
}
