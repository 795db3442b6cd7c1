/*
 * Handles a StopMeasurement request, queued or through MediatR, by rejecting a null request and
 * delegating the stop itself to the parameterless Handle of StopMeasurementHandlerBase.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Services;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Handler for <see cref="StopMeasurement"/> request.
    /// </summary>
    public class StopMeasurementHandler : StopMeasurementHandlerBase, IQueueableRequestHandler<StopMeasurement>, IRequestHandler<StopMeasurement>
    {
        /// <summary>
        /// The app, the realtime notification service and the batch controller are only passed on
        /// to the base.
        /// </summary>
        public StopMeasurementHandler(
            IDomainApp app,
            IRealtimeMeasurementNotificationService notificationService,
            IBatchMeasurementController batchMeasurementController) : base (app, notificationService, batchMeasurementController)
        {            
        }

        /// <inheritdoc/>
        public async Task Handle(StopMeasurement request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Exceptions from the base stop logic reach the caller. ConfigureAwait(false) avoids
            // resuming on the captured context.
            await Handle().ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
