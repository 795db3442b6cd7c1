/*
 * Command that carries one pulse count per channel and is written as "POS" followed by the counts
 * joined with '|', so [10, 0, 5] becomes "POS 10|0|5".
 */
using System.Collections.Generic;
using MediatR;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenIssuePulses : IRequest, IPulseGenSerializableMessage
    {
        internal const string MessageName = "POS";

        public PulseGenIssuePulses(IReadOnlyList<int> pulseCountPerChannelPerChannel)
        {
            PulseCountPerChannel = pulseCountPerChannelPerChannel;
        }

        public IReadOnlyList<int> PulseCountPerChannel { get; }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            // An empty list leaves a trailing space after the name.
            return MessageName + " " + string.Join("|", PulseCountPerChannel);
        }
    }
}
