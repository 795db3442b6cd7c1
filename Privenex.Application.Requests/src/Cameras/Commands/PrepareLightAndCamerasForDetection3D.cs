/*
 * MediatR command carrying a calibration id for 3D detection preparation. The id is not checked
 * for null.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class PrepareLightAndCamerasForDetection3D : IRequest
    {
        public PrepareLightAndCamerasForDetection3D(string calibrationId)
        {
            CalibrationId = calibrationId;
        }

        public string CalibrationId { get; }
    }
}
