/*
 * Stops the measurement for an HpVideoStopMeasuring command received through the API or the
 * request queue. StopMeasurementHandlerBase does all the work, and no method type or running-state
 * check is made here.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Domain.Common;
using MediatR;
using Utility.Messaging.Protocols.HpVideo;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.HpVideoOutput
{
    public class StopMeasurementHandler : StopMeasurementHandlerBase,
        IApiCommandHandler<HpVideoStopMeasuring>,
        IQueueableRequestHandler<HpVideoStopMeasuring>
    {
        public StopMeasurementHandler(IDomainApp app,
            IRealtimeMeasurementNotificationService measurementNotification,
            IBatchMeasurementController batchMeasurementController) : base(app, measurementNotification,
            batchMeasurementController)
        {
        }

        public async Task Handle(HpVideoStopMeasuring request, CancellationToken cancellationToken)
        {
            // The request's content is not read; the base Handle decides what to stop.
            await Handle().ConfigureAwait(false);
        }
    }
}
