namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// An error to show the user in the message queue.
    /// </summary>
    public class GenericErrorNotification
    {
        public GenericErrorNotification(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
