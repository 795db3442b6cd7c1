/*
 * MediatR notification with no data, so handlers receive only the signal itself.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Notifications
{
    public class ScaleCompensationFactorChanged : INotification
    {
        public ScaleCompensationFactorChanged()
        {
        }
    }
}
