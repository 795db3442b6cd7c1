/*
 * MediatR command carrying a calibration id for 2D detection preparation. The id is not checked
 * for null.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class PrepareLightAndCamerasForDetection2D : IRequest
    {
        public PrepareLightAndCamerasForDetection2D(string calibrationId)
        {
            CalibrationId = calibrationId;
        }

        public string CalibrationId { get; }
    }
}
