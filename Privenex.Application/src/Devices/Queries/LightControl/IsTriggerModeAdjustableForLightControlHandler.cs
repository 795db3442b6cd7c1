/*
 * Answers whether the trigger mode of one light control device can be changed. It reads the flag
 * from the device info only while that device is connected. A disconnected device yields false
 * rather than an error, so false alone does not tell "not adjustable" from "not connected".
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
    /// Implements handling of <see cref="IsTriggerModeAdjustableForLightControl"/> queries.
    /// </summary>
    public class IsTriggerModeAdjustableForLightControlHandler
        : IQueueableRequestHandler<IsTriggerModeAdjustableForLightControl, bool>
    {
        private readonly ILightControlDeviceManager _deviceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="IsTriggerModeAdjustableForLightControlHandler"/> class.
        /// </summary>
        /// <param name="deviceManager">Device manager.</param>
        public IsTriggerModeAdjustableForLightControlHandler(ILightControlDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }

        /// <inheritdoc/>
        public Task<bool> Handle(IsTriggerModeAdjustableForLightControl request, CancellationToken cancellationToken)
        {
            // Indices 0 to Count - 1 are accepted; for example, with Count 3, index 3 throws
            // ArgumentOutOfRangeException.
            if (request.DeviceIndex < 0 || request.DeviceIndex >= _deviceManager.Count)
                throw new ArgumentOutOfRangeException(nameof(request.DeviceIndex));

            if (_deviceManager.IsConnected(request.DeviceIndex))
            {
                // Device info is fetched only after IsConnected has returned true for this same
                // index.
                var info = _deviceManager.GetDeviceInfo(request.DeviceIndex);

                return Task.FromResult(info.IsTriggerModeAdjustable);
            }

            return Task.FromResult(false);
        }
    }
}
