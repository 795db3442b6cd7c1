using Utility.Messaging.Protocols.PulseGen;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to read the output mode from the PulseGen device.</summary>
    public class PulseGenGetOutputMode : IXSightMessage, IRequest<PulseGenOutputModeMessage>
    {
        /// <summary>
        /// Three letters, as the command parser requires for every name.
        /// </summary>
        internal const string MessageName = "GDM";
        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
