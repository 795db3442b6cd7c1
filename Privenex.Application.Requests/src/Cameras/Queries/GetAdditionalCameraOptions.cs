/*
 * Parameterless MediatR query answered with an AdditionalCameraOptionsDto.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class GetAdditionalCameraOptions : IRequest<AdditionalCameraOptionsDto>
{
}
