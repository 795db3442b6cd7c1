using MediatR;
using Privenex.Application.Requests.Devices.Dtos;

namespace Privenex.Application.Requests.Devices.Queries.LightControl
{
    /// <summary>
    /// Gets the light control configuration for the specified device.
    /// </summary>
    public class LoadLightControlConfiguration : IRequest<LightControlConfigurationDto>
    {
        /// <summary>
        /// Carries the index of the device whose light control configuration is loaded; the index
        /// is not range-checked here.
        /// </summary>
        public LoadLightControlConfiguration(int deviceIndex)
        {
            DeviceIndex = deviceIndex;
        }

        /// <summary>
        /// Gets the device index.
        /// </summary>
        public int DeviceIndex { get; }
    }
}
