/*
 * Stops offline computation through the API by passing control to the offline measurement stop
 * handler with a new, empty StopOfflineMeasurement.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexStopComputationHandler : IApiCommandHandler<Requests.Api.Commands.PrivenexStopComputation>
    {
        private readonly StopOfflineMeasurementHandler _stopOfflineMeasurementHandler;

        public PrivenexStopComputationHandler(StopOfflineMeasurementHandler stopOfflineMeasurementHandler)
        {
            // Construction fails at once if the stop handler is not supplied.
            _stopOfflineMeasurementHandler = stopOfflineMeasurementHandler ?? throw new ArgumentNullException(nameof(stopOfflineMeasurementHandler));
        }

        public Task Handle(Requests.Api.Commands.PrivenexStopComputation request, CancellationToken cancellationToken)
        {
            // The stop handler's task is returned as is, so completion and errors flow back to the
            // caller; the token is passed through.
            return _stopOfflineMeasurementHandler.Handle(new StopOfflineMeasurement(), cancellationToken);
        }
    }
}
