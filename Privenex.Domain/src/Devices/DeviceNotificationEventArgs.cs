using System;

namespace Privenex.Domain.Devices
{
    /// <summary>
    /// EventArgs for messages sent to external subscribers.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class DeviceNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNotificationEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="notificationType">Type of the notification.</param>
        public DeviceNotificationEventArgs(string message, NotificationType notificationType)
        {
            // Both values are stored as given; message may be null.
            Message = message;
            NotificationType = notificationType;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the type of the notification.
        /// </summary>
        public NotificationType NotificationType { get; }
    }
}
