/*
 * Reports whether the output device with the fixed name below is running, by passing that name to
 * the Handle method of IsDeviceOutputRunningHandler.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using MediatR;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogOutput
{
    public class IsMccOutputRunningHandler : IsDeviceOutputRunningHandler, IQueueableRequestHandler<IsMccOutputRunning, bool>
    {
        public IsMccOutputRunningHandler(OutputDeviceLocator outputDeviceLocator) : base(outputDeviceLocator)
        {
        }

        public Task<bool> Handle(IsMccOutputRunning request, CancellationToken cancellationToken)
        {
            // The request carries nothing, and the device is chosen solely by this literal name.
            return Handle("MCC DAQ");
        }
    }
}
