using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.HpVideoOutput
{
    /// <summary>
    /// Gets the HP video output configuration.
    /// </summary>
    public class LoadHpVideoConfiguration : IRequest<HpVideoConfigurationDto>
    {
    }
}
