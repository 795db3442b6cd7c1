using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Notification data sent by the PulseGen device when radiation detection starts.</summary>
    public class PulseGenStartMeasuring : IXSightMessage, INotification
    {
        /// <summary>
        /// Written always with the space before the status; the legacy form without it exists for
        /// reading older output.
        /// </summary>
        internal const string MessageName = "EIO R <ok>";
        internal const string LegacyMessageName = "EIO R<ok>";

        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }

    /// <summary>Notification data sent by the PulseGen device when radiation detection stops.</summary>
    public class PulseGenStopMeasuring : IXSightMessage, INotification
    {
        /// <summary>
        /// Written always with the space before the status; the legacy form without it exists for
        /// reading older output.
        /// </summary>
        internal const string MessageName = "EIO F <ok>";
        internal const string LegacyMessageName = "EIO F<ok>";

        [Pure]
        string IXSightMessage.ToSerializedString() => MessageName;
    }
}
