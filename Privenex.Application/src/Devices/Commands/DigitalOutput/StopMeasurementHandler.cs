/*
 * Stops the measurement for a GenericTextStopMeasuring command received through the API or the
 * request queue. StopMeasurementHandlerBase does all the work, and unlike the start handler no
 * method type or running-state check is made here.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Domain.Common;
using MediatR;
using Utility.Messaging.Protocols.Generic;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Commands.DigitalOutput
{
    public class StopMeasurementHandler : StopMeasurementHandlerBase,
        IApiCommandHandler<GenericTextStopMeasuring>,
        IQueueableRequestHandler<GenericTextStopMeasuring>
    {
        public StopMeasurementHandler(IDomainApp app, IRealtimeMeasurementNotificationService notificationService,
            IBatchMeasurementController batchMeasurementController) : base(app, notificationService,
            batchMeasurementController)
        {
        }

        public async Task Handle(GenericTextStopMeasuring request, CancellationToken cancellationToken)
        {
            // The request's content is not read; the base Handle decides what to stop.
            await Handle().ConfigureAwait(false);
        }
    }
}
