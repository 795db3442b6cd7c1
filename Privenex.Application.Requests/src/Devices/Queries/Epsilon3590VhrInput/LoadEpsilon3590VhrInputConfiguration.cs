/*
 * Parameterless MediatR request whose response is an Epsilon3590VhrInputConfigurationDto.
 */
using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.Epsilon3590VhrInput
{
    public class LoadEpsilon3590VhrInputConfiguration : IRequest<Epsilon3590VhrInputConfigurationDto>
    {
    }
}
