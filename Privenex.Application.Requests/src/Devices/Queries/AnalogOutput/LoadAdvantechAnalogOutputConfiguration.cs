using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets the configuration which has been configured for the Advantech analog output.
    /// </summary>
    public class LoadAdvantechAnalogOutputConfiguration : IRequest<AdvantechAnalogOutputConfigurationDto>
    {
    }
}
