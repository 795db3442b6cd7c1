namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a method file was closed.
    /// </summary>
    public class MethodClosedNotification : MethodNotificationBase
    {
        /// <summary>
        /// Sent after closing; the method named by MethodId is no longer open.
        /// </summary>
        public MethodClosedNotification(string methodId, bool is3D)
            : base(methodId, is3D) { }
    }
}
