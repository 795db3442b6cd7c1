using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogInput
{
    /// <summary>
    /// Gets the configuration which has been configured for the MCC analog input.
    /// </summary>
    public class LoadMccAnalogInputConfiguration : IRequest<MccAnalogInputConfigurationDto>
    {
    }
}
