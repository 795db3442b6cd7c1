/*
 * MediatR request that looks up camera models by product and serial number pairs, answered with an
 * array of camera model lists.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetExistingCameraModelsLegacy : IRequest<IList<CameraModelDto>[]>
    {
        public GetExistingCameraModelsLegacy(IList<(string Product, string SerialNo)> cameras)
        {
            Cameras = cameras;
        }

        public IList<(string Product, string SerialNo)> Cameras { get; }
    }
}
