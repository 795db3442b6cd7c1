namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// The user dismissed the message queue; loops stopped by an error may run again.
    /// </summary>
    public class MessageQueueDismissedNotification
    {
    }
}
