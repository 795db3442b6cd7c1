namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Only real-time notifications carry IsReadOnly; post-process ones do not.
    /// </summary>
    public abstract class MethodRealTimeNotification : MethodNotificationBase
    {
        /// <summary>
        /// Gets a value indicating if the opened method is read only.
        /// </summary>
        public bool IsReadOnly { get; }

        protected MethodRealTimeNotification(string methodId, bool isReadOnly, bool is3D) : base(methodId, is3D)
        {
            IsReadOnly = isReadOnly;
        }
    }
}
