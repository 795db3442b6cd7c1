using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to read VER data from the PulseGen device.</summary>
    public class PulseGenGetVersion : IXSightMessage, IRequest<DorriRoVersionMessage>
    {
        /// <summary>
        /// Shared with the version reply prefix, which needs the trailing space to differ from this
        /// bare command.
        /// </summary>
        internal const string MessageName = "VER";
        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
