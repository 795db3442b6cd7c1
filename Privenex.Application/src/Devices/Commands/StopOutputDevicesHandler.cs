/*
 * Stops every injected output device that reports it is running. The devices are stopped one after
 * another in array order, and each stop is awaited before the next device is checked. The
 * constructor rejects a null array.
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
    public class StopOutputDevicesHandler : IQueueableRequestHandler<StopOutputDevices>
    {
        private readonly IOutputDevice[] _outputDevices;

        public StopOutputDevicesHandler(IOutputDevice[] outputDevices)
        {
            _outputDevices = outputDevices ?? throw new ArgumentNullException(nameof(outputDevices));
        }

        public async Task Handle(StopOutputDevices request, CancellationToken cancellationToken)
        {
            foreach (var outputDevice in _outputDevices)
            {
                // Devices that are not running are skipped. If one StopAsync throws, the loop ends
                // there and the remaining devices are not stopped.
                if(outputDevice.IsRunning)
                {
                    await outputDevice.StopAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
