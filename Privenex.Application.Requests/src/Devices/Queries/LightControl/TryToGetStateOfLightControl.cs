using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.LightControl
{
    /// <summary>
    /// Tries to get the current state of the light control.
    /// </summary>
    public class TryToGetStateOfLightControl : IRequest<bool?>
    {
        /// <summary>
        /// Leaving the index null lets the handler pick the device; the result is null when no
        /// state can be read.
        /// </summary>
        public TryToGetStateOfLightControl(int? deviceIndex = null)
        {
            DeviceIndex = deviceIndex;
        }

        /// <summary>
        /// Gets the optional device index.
        /// </summary>
        public int? DeviceIndex { get; }
    }
}
