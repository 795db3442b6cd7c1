/*
 * Answers the available-port-names query by returning the serial port names the operating system
 * reports, wrapped in an already completed task.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries;
using JetBrains.Annotations;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries
{
    [UsedImplicitly]
    public class GetAvailablePortNamesHandler : IQueueableRequestHandler<GetAvailablePortNames, IReadOnlyList<string>>
    {
        public Task<IReadOnlyList<string>> Handle(GetAvailablePortNames request, CancellationToken cancellationToken)
        {
            // GetPortNames returns a string array, and the cast exposes that array as a read-only
            // list.
            return Task.FromResult((IReadOnlyList<string>)SerialPort.GetPortNames());
        }
    }
}
