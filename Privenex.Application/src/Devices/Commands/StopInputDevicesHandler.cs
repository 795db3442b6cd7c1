/*
 * Stops each injected input device that reports itself running, one at a time in array order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Devices;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
    public class StopInputDevicesHandler : IQueueableRequestHandler<StopInputDevices>
    {
        private readonly IInputDevice[] _inputDevices;

        public StopInputDevicesHandler(IInputDevice[] inputDevices)
        {
            _inputDevices = inputDevices ?? throw new ArgumentNullException(nameof(inputDevices));
        }

        #region IRequestHandler

        public async Task Handle(StopInputDevices request, CancellationToken cancellationToken)
        {
            foreach (var device in _inputDevices)
            {
                // Devices that are already stopped are skipped. An exception from one StopAsync
                // ends the loop, and later devices stay running.
                if (device.IsRunning)
                {
                    await device.StopAsync().ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
