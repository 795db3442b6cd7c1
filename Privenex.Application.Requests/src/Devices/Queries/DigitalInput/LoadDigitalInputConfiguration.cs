/*
 * Parameterless MediatR request whose response is a DigitalInputConfigurationDto.
 */
using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.DigitalInput
{
    public class LoadDigitalInputConfiguration : IRequest<DigitalInputConfigurationDto>
    {
    }
}
