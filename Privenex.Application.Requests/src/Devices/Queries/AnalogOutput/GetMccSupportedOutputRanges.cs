using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogOutput
{
    /// <summary>
    /// Gets supported MCC analog output ranges for the provided configuration.
    /// </summary>
    public class GetMccSupportedOutputRanges : IRequest<MccAnalogRangeDto[]>
    {
        /// <summary>
        /// Asks for the MCC output ranges valid for this configuration; null is not rejected.
        /// </summary>
        public GetMccSupportedOutputRanges(MccAnalogOutputConfigurationDto configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Gets the analog output configuration.
        /// </summary>
        public MccAnalogOutputConfigurationDto Configuration { get; }
    }
}
