using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets the configuration which has been configured for the MCC analog output.
    /// </summary>
    public class LoadMccAnalogOutputConfiguration : IRequest<MccAnalogOutputConfigurationDto>
    {
    }
}
