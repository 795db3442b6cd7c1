using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.DigitalOutput
{
    /// <summary>
    /// Gets the digital output configuration.
    /// </summary>
    public class LoadDigitalOutputConfiguration : IRequest<DigitalOutputConfigurationDto>
    {
    }
}
