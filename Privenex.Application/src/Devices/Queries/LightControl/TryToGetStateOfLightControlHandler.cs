/*
 * Reads the state of the light control devices and returns null instead of throwing when nothing
 * suitable is connected. Without a DeviceIndex it asks for the combined state of all devices,
 * guarded by IsAnyConnected. With an index it asks that single device, guarded by IsConnected. The
 * nullable bool gives three outcomes: true, false, or null for no connection.
 */
namespace Privenex.Application.Devices.Queries.LightControl
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Queries.LightControl;
    using Privenex.Domain.Devices.LightControl;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="TryToGetStateOfLightControl"/> queries.
    /// </summary>
    public class TryToGetStateOfLightControlHandler : IQueueableRequestHandler<TryToGetStateOfLightControl, bool?>
    {
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        /// <summary>
        /// Initializes a new instance of <see cref="TryToGetStateOfLightControlHandler"/>.
        /// </summary>
        /// <param name="lightControlDeviceManager">Interface to <see cref="ILightControlDeviceManager"/>s.</param>
        public TryToGetStateOfLightControlHandler(
            ILightControlDeviceManager lightControlDeviceManager)
        {
            _lightControlDeviceManager = lightControlDeviceManager ??
                                         throw new ArgumentNullException(nameof(lightControlDeviceManager));
        }

        /// <inheritdoc/>
        public async Task<bool?> Handle(TryToGetStateOfLightControl request, CancellationToken cancellationToken)
        {
            // A missing index selects all devices; a single connected device is enough to pass the
            // guard below and reach GetStateOfAllAsync.
            if (!request.DeviceIndex.HasValue)
            {
                if (!_lightControlDeviceManager.IsAnyConnected())
                    return null;

                // ConfigureAwait(false) lets the continuation run on any thread rather than the
                // caller's synchronization context.
                bool result = await _lightControlDeviceManager.GetStateOfAllAsync()
                    .ConfigureAwait(false);

                return result;
            }

            // A disconnected device returns null before any asynchronous call is made.
            if (!_lightControlDeviceManager.IsConnected(request.DeviceIndex.Value))
                return null;

            bool otherResult = await _lightControlDeviceManager.GetStateAsync(request.DeviceIndex.Value)
                .ConfigureAwait(false);
            return otherResult;
        }
    }
}
