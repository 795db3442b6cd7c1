/*
 * Parameterless MediatR query whose handler returns the PulseGen output configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.PulseGenOutput;

public class LoadPulseGenOutputConfiguration : IRequest<PulseGenOutputConfigurationDto>
{
}
