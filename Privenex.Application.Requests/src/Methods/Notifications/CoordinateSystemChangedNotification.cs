using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification of the CS changed in the make method view model or method manipulation workflow.
    /// Typically leads to changing the file manager, updateing the dialog views, etc.
    /// </summary>
    public class CoordinateSystemChangedNotification : INotification
    {
        /// <summary>
        /// Instantiates the notification without flag.
        /// </summary>
        public CoordinateSystemChangedNotification(string methodId)
        {
            // MethodId may be null; nothing is checked.
            MethodId = methodId;
        }

        /// <summary>
        /// The current method identifier.
        /// </summary>
        public string MethodId { get; }

    }
}
