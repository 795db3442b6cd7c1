/*
 * Parameterless MediatR request answered with a HeControllerInputConfigurationDto.
 */
using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.HeController
{
    public class LoadHeControllerInputConfiguration : IRequest<HeControllerInputConfigurationDto>
    {
    }
}
