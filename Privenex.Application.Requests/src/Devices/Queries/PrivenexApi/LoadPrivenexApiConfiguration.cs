using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.PrivenexApi
{
    /// <summary>
    /// Gets the Privenex API output configuration.
    /// </summary>
    public class LoadPrivenexApiConfiguration : IRequest<PrivenexApiConfigurationDto>
    {
    }
}
