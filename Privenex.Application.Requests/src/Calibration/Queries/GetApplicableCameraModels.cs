/*
 * MediatR request carrying camera descriptions, answered with an array of camera model lists. The
 * camera list is stored without a null check.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetApplicableCameraModels : IRequest<IList<CameraModelDto>[]>
    {
        public GetApplicableCameraModels(IReadOnlyList<ICameraDescription> cameras)
        {
            Cameras = cameras;
        }

        public IReadOnlyList<ICameraDescription> Cameras { get; }
    }
}
