/*
 * Request for the current trigger mode, sent as the bare line "GTF" and answered with a
 * PulseGenTriggerModeMessage such as "GTF 1 <ok>".
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenGetTriggerMode : IRequest<PulseGenTriggerModeMessage>, IPulseGenSerializableMessage
    {
        internal const string MessageName = "GTF";

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
