/*
 * Parameterless query answered with a camera feature DTO for the dynamic recorder's frame rate.
 */
using Privenex.Application.Requests.Cameras.Dtos;

using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetDynamicRecorderFps : IRequest<CameraFeatureDto>
{
}
