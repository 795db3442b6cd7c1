using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification of Dynamic recorder initialization.
    /// </summary>
    public class DynamicRecorderInitializedNotification : INotification
    {
        /// <summary>
        /// The id is not null-checked, unlike notifications derived from MethodNotificationBase.
        /// </summary>
        public DynamicRecorderInitializedNotification(string methodId, bool is3D)
        {
            MethodId = methodId;
            Is3D = is3D;
        }

        /// <summary>
        /// The current method identifier.
        /// </summary>
        public string MethodId { get; }
        /// <summary>
        /// True for 3D, false for 2D.
        /// </summary>
        public bool Is3D { get; }

    }
}
