namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// A video export started (true) or stopped (false).
    /// </summary>
    public class VideoRecordingChangedNotification
    {
        public VideoRecordingChangedNotification(bool isStartedNotStopped)
        {
            IsStartedNotStopped = isStartedNotStopped;
        }

        public bool IsStartedNotStopped { get; }
    }
}
