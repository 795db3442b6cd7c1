/*
 * Parameterless MediatR query whose handler returns the MercuryRt configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.MercuryRT;

public class LoadMercuryRtConfiguration : IRequest<MercuryRtConfigurationDto>
{
}
