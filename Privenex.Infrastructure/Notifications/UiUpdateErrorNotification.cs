namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// A failed periodic UI update, shown in the message queue.
    /// </summary>
    public class UiUpdateErrorNotification
    {
        public UiUpdateErrorNotification(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
