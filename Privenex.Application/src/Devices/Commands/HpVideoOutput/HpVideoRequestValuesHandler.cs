/*
 * Returns the last values reported by the HP Video output device. The device is resolved by name
 * through the OutputDeviceLocator delegate and cast to IHpVideoOutputDevice, and its GetLastValues
 * result is wrapped in an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Devices;
using MediatR;
using Utility.Messaging.Protocols.HpVideo;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.HpVideoOutput
{
    public class HpVideoRequestValuesHandler : IQueueableRequestHandler<HpVideoRequestValues, HpVideoValues>
    {
        private readonly OutputDeviceLocator _outputDeviceLocator;

        public HpVideoRequestValuesHandler(OutputDeviceLocator outputDeviceLocator)
        {
            _outputDeviceLocator = outputDeviceLocator;
        }

        public Task<HpVideoValues> Handle(HpVideoRequestValues request, CancellationToken cancellationToken)
        {
            // The explicit cast throws InvalidCastException if the device returned for "HP Video"
            // does not implement IHpVideoOutputDevice.
            var device = (IHpVideoOutputDevice) _outputDeviceLocator("HP Video");
            return Task.FromResult(device.GetLastValues());
        }
    }
}
