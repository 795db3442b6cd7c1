using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    /// <summary>
    /// Applies the light control configuration for a specific device.
    /// </summary>
    public class ApplyLightControlConfiguration(LightControlConfigurationDto configuration,
                                                int deviceIndex,
                                                bool connectDevice)
        : IRequest
    {
        #region Methods

        /// <summary>
        /// Stored without a null check; DeviceIndex picks which light control device receives it.
        /// </summary>
        public LightControlConfigurationDto Configuration { get; } = configuration;

        /// <summary>
        /// The index is not range-checked here, so an out-of-range value reaches the handler
        /// unchanged.
        /// </summary>
        public int DeviceIndex { get; } = deviceIndex;

        /// <summary>
        /// Indicates, whether the device should be connected and started after the configuration was applied.
        /// The apply command must not start the device in case the command stands alone.
        /// However, when the device must be connected, the flag must be true.
        /// </summary>
        public bool ConnectDevice { get; } = connectDevice;

        #endregion Methods
    }
}
