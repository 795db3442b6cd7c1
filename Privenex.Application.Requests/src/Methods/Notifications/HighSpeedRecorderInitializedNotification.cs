using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification of HighSpeed recorder initialization.
    /// </summary>
    public class HighSpeedRecorderInitializedNotification : INotification
    {
        /// <summary>
        /// Same shape as the dynamic recorder notification; the id is not null-checked.
        /// </summary>
        public HighSpeedRecorderInitializedNotification(string methodId, bool is3D)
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
