/*
 * Subscribes the reporting service to every injected input device and then every injected output
 * device. The request carries no data, and all of the work runs synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Devices.Services;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Domain.Devices;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands
{
    public class RegisterDeviceNotificationsHandler : IQueueableRequestHandler<RegisterDeviceNotifications>
    {
        private readonly IInputDevice[] _inputDevices;
        private readonly IOutputDevice[] _outputDevices;
        private readonly IDeviceMessageReportingService _reportingService;

        public RegisterDeviceNotificationsHandler(IInputDevice[] inputDevices, IOutputDevice[] outputDevices, IDeviceMessageReportingService reportingService)
        {
            // All three dependencies are null-checked here, so Handle can use them without checks.
            _inputDevices = inputDevices ?? throw new ArgumentNullException(nameof(inputDevices));
            _outputDevices = outputDevices ?? throw new ArgumentNullException(nameof(outputDevices));
            _reportingService = reportingService ?? throw new ArgumentNullException(nameof(reportingService));
        }

        #region IRequestHandler<RegisterDeviceNotifications>

        public Task Handle(RegisterDeviceNotifications request, CancellationToken cancellationToken)
        {
            _reportingService.RegisterEvents(_inputDevices);
            _reportingService.RegisterEvents(_outputDevices);

            // Returns an already completed task because registration is synchronous. Because the
            // method isn't async, an exception from RegisterEvents is thrown directly from Handle
            // rather than carried in the task.
            return Task.FromResult(0);
        }

        #endregion
    }
}
