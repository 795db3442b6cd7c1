/*
 * Request for the device versions, sent as the bare line "VER" and answered with a
 * PulseGenDeviceVersionMessage.
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenGetVersion : IRequest<PulseGenDeviceVersionMessage>, IPulseGenSerializableMessage
    {
        internal const string MessageName = "VER";

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
