/*
 * Stops the running measurement in response to a Mercury RT API command. Handle enables the
 * device's stopped notification, then awaits the inherited parameterless Handle of
 * StopMeasurementHandlerBase. That base receives the app, the notification service and the batch
 * controller through the constructor.
 */
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Measurement.Services;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt
{
    public class StopMeasurementHandler : StopMeasurementHandlerBase, IApiCommandHandler<MercuryRtStopMeasuring>
    {
        private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;

        public StopMeasurementHandler(IDomainApp app,
            IRealtimeMeasurementNotificationService notificationService,
            IBatchMeasurementController batchMeasurementController, IMercuryRtOutputDevice mercuryRtOutputDevice) : base(app, notificationService, batchMeasurementController)
        {
            _mercuryRtOutputDevice = mercuryRtOutputDevice;
        }

        public async Task Handle(MercuryRtStopMeasuring request, CancellationToken cancellationToken)
        {
            // The notification is enabled before the stop is awaited. Unlike the start handler,
            // this handler does not itself check the method or method computer before calling the
            // base.
            _mercuryRtOutputDevice.EnableStoppedNotification();
            await Handle().ConfigureAwait(false);
        }
    }
}
