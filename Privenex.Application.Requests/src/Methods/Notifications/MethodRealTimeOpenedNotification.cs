using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a real-time method was successfully opened.
    /// </summary>
    public class MethodRealTimeOpenedNotification : MethodRealTimeNotification
    {
        /// <summary>
        /// Initializes the notification.
        /// </summary>
        public MethodRealTimeOpenedNotification(string methodId,
                                                bool isReadOnly,
                                                bool is3D,
                                                bool probePositionReset,
                                                bool openedRemotely,
                                                string cameraSyncError,
                                                IReadOnlyList<string> inputDeviceErrors)
            : base(methodId, isReadOnly, is3D)
        {
            // CameraSyncError is null when there is no sync error, so a non-null string alone
            // signals a failure.
            ProbePositionReset = probePositionReset;
            CameraSyncError = cameraSyncError;
            // The list is stored as passed and may be null or empty when no device reported an
            // error.
            InputDeviceErrors = inputDeviceErrors;
            OpenedRemotely = openedRemotely;
        }

        /// <summary>
        /// Gets a value indicating if the probe positions were discarded during opening.
        /// </summary>
        public bool ProbePositionReset { get; }

        /// <summary>
        /// Gets a value indicating if there is any camera sync error. Null, if none.
        /// </summary>
        public string CameraSyncError { get; }

        /// <summary>
        /// Gets the input device errors occurring when opening the method.
        /// </summary>
        public IReadOnlyList<string> InputDeviceErrors { get; }


        /// <summary>
        /// True when the method was opened by a remote request rather than locally.
        /// </summary>
        public bool OpenedRemotely { get; }
    }
}
