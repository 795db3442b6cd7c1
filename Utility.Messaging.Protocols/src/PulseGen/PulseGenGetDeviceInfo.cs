/*
 * Request for the device information, sent as the bare line "DEV" and answered with a
 * PulseGenDeviceInfoMessage.
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenGetDeviceInfo : IRequest<PulseGenDeviceInfoMessage>, IPulseGenSerializableMessage
    {
        internal const string MessageName = "DEV";

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
