namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a real-time method is being opened.
    /// </summary>
    public class MethodRealTimeOpeningNotification : MethodRealTimeNotification
    {
        /// <summary>
        /// Initializes the notification.
        /// </summary>
        public MethodRealTimeOpeningNotification(string methodId, bool isReadOnly, bool is3D)
            : base(methodId, isReadOnly, is3D) { }
    }
}
