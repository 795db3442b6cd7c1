using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets the stored Advantech analog output configuration.
    /// </summary>
    public class LoadAdvantechConfiguration : IRequest<AdvantechAnalogOutputConfigurationDto>
    {
    }

    /// <summary>
    /// Gets the stored MCC analog output configuration.
    /// </summary>
    public class LoadMccConfiguration : IRequest<MccAnalogOutputConfigurationDto>
    {
    }
}
