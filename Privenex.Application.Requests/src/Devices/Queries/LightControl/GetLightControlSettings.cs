/*
 * Parameterless MediatR query whose handler returns a single light control settings DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.LightControl;

public class GetLightControlSettings : IRequest<LightControlSettingsDto>
{
}
