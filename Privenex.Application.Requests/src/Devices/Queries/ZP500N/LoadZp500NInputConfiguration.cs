/*
 * Parameterless MediatR query whose handler returns the Zp500N input configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.ZP500N;

public class LoadZp500NInputConfiguration : IRequest<Zp500NInputConfigurationDto>
{
}
