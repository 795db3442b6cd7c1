/*
 * Parameterless MediatR query answered with the gain as a CameraFeatureDto.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetCameraGain : IRequest<CameraFeatureDto>
    {
    }
}
