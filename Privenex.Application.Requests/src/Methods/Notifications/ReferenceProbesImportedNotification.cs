using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that reference probes were imported.
    /// </summary>
    public class ReferenceProbesImportedNotification : INotification
    {
        /// <summary>
        /// MethodId is not null-checked here, unlike notifications derived from
        /// MethodNotificationBase.
        /// </summary>
        public ReferenceProbesImportedNotification(string methodId, bool probePositionReset)
        {
            MethodId = methodId;
            ProbePositionReset = probePositionReset;
        }

        /// <summary>
        /// Gets the current method identifier.
        /// </summary>
        public string MethodId { get; }

        /// <summary>
        /// Gets a value indicating if the probe positions were discarded during opening.
        /// </summary>
        public bool ProbePositionReset { get; }
    }
}
