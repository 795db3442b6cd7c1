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
    public class IsAdvantechOutputRunningHandler : IsDeviceOutputRunningHandler, IQueueableRequestHandler<IsAdvantechOutputRunning, bool>
    {
        public IsAdvantechOutputRunningHandler(OutputDeviceLocator outputDeviceLocator) : base(outputDeviceLocator)
        {
        }

        public Task<bool> Handle(IsAdvantechOutputRunning request, CancellationToken cancellationToken)
        {
            // The request has no fields, and this literal must match the name the output locator
            // resolves.
            return Handle("Advantech DAQ");
        }
    }
}
