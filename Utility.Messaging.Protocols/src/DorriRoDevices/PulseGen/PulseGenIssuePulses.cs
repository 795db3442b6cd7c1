using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to issue POS data to the PulseGen device.</summary>
    public class PulseGenIssuePulses : IXSightMessage, IRequest
    {
        /// <summary>
        /// Channel counts are joined with '|', e.g. [3, 0, 5] gives "POS 3|0|5".
        /// </summary>
        internal const string MessageName = "POS";

        /// <summary>Message constructor.</summary>
        public PulseGenIssuePulses(IReadOnlyList<int> pulseCountPerChannel)
        {
            PulseCountPerChannel = pulseCountPerChannel;
        }

        /// <summary>Count of pulses per channel</summary>
        public IReadOnlyList<int> PulseCountPerChannel { get; }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // An empty list writes "POS " with a trailing space, which trims back to a bare name
            // when parsed.
            return $"{MessageName} {string.Join("|", PulseCountPerChannel)}";
        }
    }
}
