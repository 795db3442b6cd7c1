/*
 * Parameterless MediatR query whose response is a GeneralSettingsDto.
 */
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Queries
{
    public class GetGeneralSettings : IRequest<GeneralSettingsDto>
    {
    }
}
