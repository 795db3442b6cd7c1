using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogInput
{
    /// <summary>
    /// Gets the configuration which has been configured for the Advantech analog input.
    /// </summary>
    public class LoadAdvantechAnalogInputConfiguration : IRequest<AdvantechAnalogInputConfigurationDto>
    {
    }
}
