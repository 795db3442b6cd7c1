/*
 * MediatR notification carrying an integer progress value. The constructor applies no range check
 * to it.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Notifications
{
    public class PointConfirmer3dProgressNotification : INotification
    {
        public PointConfirmer3dProgressNotification(int progressValue)
        {
            ProgressValue = progressValue;
        }

        public int ProgressValue { get; }
    }
}
