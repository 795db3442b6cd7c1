/*
 * Request for the current output mode, sent as the bare line "GDM" and answered with a
 * PulseGenOutputModeMessage such as "GDM 0 <ok>".
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenGetOutputMode : IRequest<PulseGenOutputModeMessage>, IPulseGenSerializableMessage
    {
        internal const string MessageName = "GDM";

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
