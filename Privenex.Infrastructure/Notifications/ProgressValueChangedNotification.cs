namespace Privenex.Infrastructure.Notifications
{
    /// <summary>
    /// Progress as a fraction from 0 to 1.
    /// </summary>
    public class ProgressValueChangedNotification
    {
        public ProgressValueChangedNotification(double progressValue)
        {
            ProgressValue = progressValue;
        }

        public double ProgressValue { get; }
    }
}
