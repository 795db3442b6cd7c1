using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Request to read DEV data from the PulseGen device.</summary>
    public class PulseGenGetDeviceInfo : IXSightMessage, IRequest<PulseGenDeviceInfoMessage>
    {
        /// <summary>
        /// Three letters, as the command parser requires for every name.
        /// </summary>
        internal const string MessageName = "DEV";
        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
