/*
 * MediatR command carrying the ids of the cameras to open. The list is stored without a null
 * check.
 */
using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class OpenCameras : IRequest
    {
        public OpenCameras(IReadOnlyList<string> cameraIds)
        {
            CameraIds = cameraIds;
        }

        public IReadOnlyList<string> CameraIds { get; }
    }
}
