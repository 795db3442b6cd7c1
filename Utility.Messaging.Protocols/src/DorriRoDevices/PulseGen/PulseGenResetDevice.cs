using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to issue RST data to the PulseGen device.</summary>
    public class PulseGenResetDevice : IXSightMessage, IRequest
    {
        /// <summary>
        /// Carries no parameter and expects no typed reply.
        /// </summary>
        internal const string MessageName = "RST";
        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
