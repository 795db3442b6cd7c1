/*
 * Toggles offline measurement with a single command. It acts only on an open offline method that
 * was not loaded from results. If no method computer exists, it starts measurement through the
 * start handler; otherwise it stops measurement through the stop handler. In any other state it
 * only logs a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class ToggleOfflineMeasurementHandler : IQueueableRequestHandler<ToggleOfflineMeasurement>
    {
        private readonly IDomainApp _app;
        private readonly IRequestHandler<StartOfflineMeasurement> _startMeasurementHandler;
        private readonly IRequestHandler<StopOfflineMeasurement> _stopMeasurementHandler;

        /// <summary>
        /// The concrete start and stop handler types are injected, but they are kept only through
        /// their request handler interfaces.
        /// </summary>
        public ToggleOfflineMeasurementHandler(
            IDomainApp app,
            StartOfflineMeasurementHandler startMeasurementHandler,
            StopOfflineMeasurementHandler stopMeasurementHandler)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _startMeasurementHandler = startMeasurementHandler ??
                                       throw new ArgumentNullException(nameof(startMeasurementHandler));
            _stopMeasurementHandler = stopMeasurementHandler ??
                                      throw new ArgumentNullException(nameof(stopMeasurementHandler));
        }

        public async Task Handle(ToggleOfflineMeasurement request, CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The pattern fails when no method is open, when the method is not offline, or when
            // ResultsInfo is set. Data loaded from results is therefore never started or stopped
            // here.
            if (_app.Method is not OfflineMethod { ResultsInfo: null })
            {
                Log.Warn("Toggle (start/stop) offline measurement is only supported for offline methods without "
                         + "ResultsInfo.");
                return;
            }

            // Whether a method computer exists is the only running state checked. Both branches
            // pass the cancellation token on.
            if (_app.MethodComputer is null)
            {
                await _startMeasurementHandler.Handle(new StartOfflineMeasurement(), cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                await _stopMeasurementHandler.Handle(new StopOfflineMeasurement(), cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(ToggleOfflineMeasurementHandler));
    }
}
