using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.Doli
{
    /// <summary>
    /// Gets the DOLI output configuration.
    /// </summary>
    public class LoadDoliConfiguration : IRequest<DoliConfigurationDto>
    {
    }
}
