using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets supported Advantech analog output ranges for the provided configuration.
    /// </summary>
    public class GetAdvantechSupportedOutputRanges : IRequest<AdvantechAnalogRangeDto[]>
    {
        /// <summary>
        /// Ranges depend on the configuration passed in, which is not checked here.
        /// </summary>
        public GetAdvantechSupportedOutputRanges(AdvantechAnalogOutputConfigurationDto configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Gets the analog output configuration.
        /// </summary>
        public AdvantechAnalogOutputConfigurationDto Configuration { get; }
    }
}
