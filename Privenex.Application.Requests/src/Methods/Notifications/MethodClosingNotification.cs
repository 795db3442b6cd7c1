namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a method file is being closed.
    /// </summary>
    public class MethodClosingNotification : MethodNotificationBase
    {
        /// <summary>
        /// Sent before closing; MethodClosedNotification follows once the method is closed.
        /// </summary>
        public MethodClosingNotification(string methodId, bool is3D)
            : base(methodId, is3D) { }
    }
}
