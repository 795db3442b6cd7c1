/*
 * Parameterless MediatR query whose response is a GlobalCalibrationSettingsDto.
 */
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Queries
{
    public class GetGlobalCalibrationSettings : IRequest<GlobalCalibrationSettingsDto>
    {
    }
}
