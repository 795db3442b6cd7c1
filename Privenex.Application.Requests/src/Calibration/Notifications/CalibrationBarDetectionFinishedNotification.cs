/*
 * MediatR notification that brings a calibration id and its bar detection result to every
 * registered handler.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Notifications
{
    public class CalibrationBarDetectionFinishedNotification : INotification
    {
        public CalibrationBarDetectionFinishedNotification(string calibrationId, CalibrationBarDetectionResult result)
        {
            Result = result;
            CalibrationId = calibrationId;
        }

        public string CalibrationId { get; }

        public CalibrationBarDetectionResult Result { get; }
    }
}
