using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a method file was loaded.
    /// </summary>
    public class MethodLoadedNotification : INotification
    {
        /// <summary>
        /// Instantiates the notification.
        /// </summary>
        public MethodLoadedNotification(bool requiresDelay = true)
        {
            // The default is true, so callers must pass false explicitly to skip the delay.
            RequiresDelay = requiresDelay;
        }

        /// <summary>
        /// Gets a value indication if any handler requires a delay until continuing.
        /// </summary>
        public bool RequiresDelay { get; }
    }
}
