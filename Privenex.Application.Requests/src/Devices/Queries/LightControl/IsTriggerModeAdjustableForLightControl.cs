using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.LightControl
{
    /// <summary>
    /// Gets a value indicating whether the trigger mode is adjustable.
    /// </summary>
    public class IsTriggerModeAdjustableForLightControl : IRequest<bool>
    {
        /// <summary>
        /// Asks whether the light control at this index allows its trigger mode to be changed.
        /// </summary>
        public IsTriggerModeAdjustableForLightControl(int deviceIndex)
        {
            DeviceIndex = deviceIndex;
        }

        /// <summary>
        /// Gets the device index.
        /// </summary>
        public int DeviceIndex { get; }
    }
}
