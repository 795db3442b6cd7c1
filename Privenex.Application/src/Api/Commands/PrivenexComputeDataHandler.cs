/*
 * Exposes the start of offline computation to the API by passing control to the existing start
 * handler. It builds a fresh StartOfflineMeasurement that takes nothing from the API request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexComputeDataHandler : IApiCommandHandler<Requests.Api.Commands.PrivenexComputeData>
    {
        private readonly StartOfflineMeasurementHandler _startOfflineMeasurementHandler;

        public PrivenexComputeDataHandler(StartOfflineMeasurementHandler startOfflineMeasurementHandler)
        {
            // A missing dependency fails at construction instead of at the first request.
            _startOfflineMeasurementHandler = startOfflineMeasurementHandler ?? throw new ArgumentNullException(nameof(startOfflineMeasurementHandler));
        }

        public async Task Handle(Requests.Api.Commands.PrivenexComputeData request, CancellationToken ct)
        {
            // The start handler is awaited, so its exceptions and completion reach the API caller.
            await _startOfflineMeasurementHandler.Handle(new StartOfflineMeasurement(), ct);
        }
    }
}
