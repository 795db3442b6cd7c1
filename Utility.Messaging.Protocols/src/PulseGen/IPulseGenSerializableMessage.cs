/*
 * Lets each PulseGen message produce its own wire text, which the mapper sends as it is.
 */
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.PulseGen
{
    internal interface IPulseGenSerializableMessage
    {
        [Pure]
        string ToSerializedString();
    }
}
