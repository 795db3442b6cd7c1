/*
 * MediatR notification that carries only the id of the calibration whose bar detection is
 * starting.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Notifications
{
    public class CalibrationBarDetectionStartingNotification : INotification
    {
        public CalibrationBarDetectionStartingNotification(string calibrationId)
        {
            CalibrationId = calibrationId;
        }

        public string CalibrationId { get; }
    }
}
