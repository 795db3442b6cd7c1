/*
 * Parameterless MediatR query whose response is a GlobalTrackingSettingsDto.
 */
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Queries
{
    public class GetGlobalTrackingSettings : IRequest<GlobalTrackingSettingsDto>
    {
    }
}
