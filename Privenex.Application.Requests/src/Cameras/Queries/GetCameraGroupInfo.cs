/*
 * Parameterless MediatR query answered with a CameraGroupInfoDto.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class GetCameraGroupInfo : IRequest<CameraGroupInfoDto>
{
}
