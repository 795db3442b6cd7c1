using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    /// <summary>
    /// Stores the configuration of a 'light control' device.
    /// It contains the generic parameters and the device-specific configuration.
    /// It is to apply the device-specific parameters to the device.
    /// </summary>
    public class SaveLightControlConfiguration(LightControlConfigurationDto configuration, int deviceIndex) : IRequest
    {
        #region Methods

        /// <summary>
        /// Stored without a null check, unlike the settings request, which rejects null lists.
        /// </summary>
        public LightControlConfigurationDto Configuration { get; } = configuration;

        /// <summary>
        /// Not range-checked here; selects the device whose configuration is stored.
        /// </summary>
        public int DeviceIndex { get; } = deviceIndex;

        #endregion Methods
    }
}
