/*
 * Notification for the stop measuring event, whose whole line, status marker included, is "EIO F
 * <ok>" in both directions.
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenStopMeasuring : INotification, IPulseGenSerializableMessage
    {
        internal const string MessageName = "EIO F <ok>";

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
