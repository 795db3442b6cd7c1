/*
 * Reports whether the light control device at the requested index is connected, which this query
 * treats as running. The request must be non-null, and its index is validated against the device
 * manager's Count before IsConnected is asked. A bad request therefore fails with an exception
 * instead of returning false.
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
    /// Implements handling of <see cref="IsLightControlRunning"/> queries.
    /// </summary>
    public class IsLightControlRunningHandler : IQueueableRequestHandler<IsLightControlRunning, bool>
    {
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        /// <summary>
        /// Initializes a new instance of <see cref="IsLightControlRunningHandler"/>.
        /// </summary>
        /// <param name="lightControlDeviceManager">Interface to <see cref="ILightControlDeviceManager"/>s.</param>
        public IsLightControlRunningHandler(ILightControlDeviceManager lightControlDeviceManager)
        {
            _lightControlDeviceManager = lightControlDeviceManager ??
                                         throw new ArgumentNullException(nameof(lightControlDeviceManager));
        }

        /// <inheritdoc/>
        public Task<bool> Handle(IsLightControlRunning request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Valid indices run from 0 to Count - 1. With Count 2, index 2 is rejected, and with
            // no devices every index is rejected. The exception message is just the text
            // DeviceIndex.
            if (request.DeviceIndex < 0 || request.DeviceIndex >= _lightControlDeviceManager.Count)
                throw new IndexOutOfRangeException(nameof(request.DeviceIndex));

            return Task.FromResult(_lightControlDeviceManager.IsConnected(request.DeviceIndex));
        }
    }
}
