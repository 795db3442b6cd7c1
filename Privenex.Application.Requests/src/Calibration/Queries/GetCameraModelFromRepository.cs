/*
 * MediatR request for one computed camera model, identified by a model or calibration name plus a
 * camera id, with Source naming where to look. No argument is checked for null here.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCameraModelFromRepository : IRequest<IComputedCameraModel>
    {
        public GetCameraModelFromRepository(string modelOrCalibrationName, string cameraId, CameraModelSourceDto source)
        {
            ModelOrCalibrationName = modelOrCalibrationName;
            CameraId = cameraId;
            Source = source;
        }

        public string ModelOrCalibrationName { get; }

        public string CameraId { get; }

        public CameraModelSourceDto Source { get; }
    }
}
