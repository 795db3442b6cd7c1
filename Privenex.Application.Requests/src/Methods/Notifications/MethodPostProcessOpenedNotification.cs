namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notifiction that off offline method was successfully opened.
    /// </summary>
    public class MethodPostProcessOpenedNotification : MethodPostProcessNotification
    {
        /// <summary>
        /// Initializes the notification. 
        /// </summary>
        public MethodPostProcessOpenedNotification(string methodId, bool is3D,
                                                   bool probePositionReset,
                                                   bool openedRemotely) :
            base(methodId, is3D)
        {
            // Unlike the real-time variant, this one carries no read-only flag, camera sync error
            // or device errors.
            ProbePositionReset = probePositionReset;
            OpenedRemotely = openedRemotely;
        }

        /// <summary>
        /// Gets a value indicating if the probe positions were discarded during opening.
        /// </summary>
        public bool ProbePositionReset { get; }

        /// <summary>
        /// True when the method was opened by a remote request rather than locally.
        /// </summary>
        public bool OpenedRemotely { get; }
    }
}
