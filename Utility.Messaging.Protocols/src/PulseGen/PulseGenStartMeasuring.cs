/*
 * Notification for the start measuring event, whose whole line, status marker included, is "EIO R
 * <ok>" in both directions.
 */
using JetBrains.Annotations;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenStartMeasuring : INotification, IPulseGenSerializableMessage
    {
        internal const string MessageName = "EIO R <ok>";

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return MessageName;
        }
    }
}
