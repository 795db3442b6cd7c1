using Utility.Messaging.Protocols.PulseGen;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to read the trigger mode from the PulseGen device.</summary>
    public class PulseGenGetTriggerMode : IXSightMessage, IRequest<PulseGenTriggerModeMessage>
    {
        /// <summary>
        /// Three letters, as the command parser requires for every name.
        /// </summary>
        internal const string MessageName = "GTF";
        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
