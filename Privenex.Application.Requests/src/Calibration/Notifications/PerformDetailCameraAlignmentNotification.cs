/*
 * MediatR notification that carries only a calibration id, with no other alignment data.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Notifications
{
    public class PerformDetailCameraAlignmentNotification : INotification
    {
        public PerformDetailCameraAlignmentNotification(string calibrationId)
        {
            CalibrationId = calibrationId;
        }

        public string CalibrationId { get; }
    }
}
