/*
 * MediatR command carrying a CameraTypesDto, which is passed to the handler unchanged.
 */
using Privenex.Application.Requests.Cameras.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class RefreshConnectedCameras : IRequest
    {
        public RefreshConnectedCameras(CameraTypesDto cameraTypes)
        {
            CameraTypes = cameraTypes;
        }

        public CameraTypesDto CameraTypes { get; }
    }
}
