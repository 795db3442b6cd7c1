using Privenex.Infrastructure;

namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// What the taskbar progress shows now.
    /// </summary>
    public class ProgressReportingStateChangedNotification
    {
        public ProgressReportingStateChangedNotification(ProgressReportingState state)
        {
            State = state;
        }

        public ProgressReportingState State { get; }
    }
}
