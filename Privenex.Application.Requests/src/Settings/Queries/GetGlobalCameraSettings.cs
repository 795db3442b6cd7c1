/*
 * Parameterless MediatR query whose response is a GlobalCameraSettingsDto.
 */
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Queries
{
    public class GetGlobalCameraSettings : IRequest<GlobalCameraSettingsDto>
    {
    }
}
