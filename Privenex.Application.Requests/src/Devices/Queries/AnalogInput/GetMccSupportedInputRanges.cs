using MediatR;

using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.AnalogInput
{
    /// <summary>
    /// Gets supported MCC analog input ranges for the provided configuration.
    /// </summary>
    public class GetMccSupportedInputRanges : IRequest<MccAnalogRangeDto[]>
    {
        /// <summary>
        /// Asks for the MCC input ranges valid for this configuration; null is not rejected.
        /// </summary>
        public GetMccSupportedInputRanges(MccAnalogInputConfigurationDto configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Gets the analog input configuration.
        /// </summary>
        public MccAnalogInputConfigurationDto Configuration { get; }
    }
}
