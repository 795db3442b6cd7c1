/*
 * Parameterless MediatR query whose handler returns the PixConnect input configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.PixConnectInput;

public class LoadPixConnectInputConfiguration : IRequest<PixConnectInputConfigurationDto>
{
}
