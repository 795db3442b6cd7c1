/*
 * Starts or stops a realtime measurement from a single request, depending on whether a method
 * computer is active. For non-realtime methods it only logs a warning, and it skips a start while
 * buffered images are still being saved. Missing cameras throw an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Measurement.Commands;

public class ToggleMeasurementHandler
    : IQueueableRequestHandler<ToggleMeasurement>, IRequestHandler<ToggleMeasurement>
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(ToggleMeasurementHandler));

    private readonly IDomainApp _app;
    private readonly IRequestHandler<StartMeasurement> _startMeasurementHandler;
    private readonly IRequestHandler<StopMeasurement> _stopMeasurementHandler;

    public ToggleMeasurementHandler(
        IDomainApp app,
        StartMeasurementHandler startMeasurementHandler,
        StopMeasurementHandler stopMeasurementHandler)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _startMeasurementHandler =
            startMeasurementHandler ?? throw new ArgumentNullException(nameof(startMeasurementHandler));
        _stopMeasurementHandler = stopMeasurementHandler ?? throw new ArgumentNullException(nameof(stopMeasurementHandler));
    }

    public async Task Handle(ToggleMeasurement request, CancellationToken cancellationToken)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Unsupported method kinds are ignored with a warning, not an exception, so a toggle
        // request in the wrong mode does not fail.
        if (_app.Method is not RealtimeMethod)
        {
            Log.Warn("Toggle (start/stop) measurement is only supported for realtime methods.");
            return;
        }

        var cameraManager = _app.CameraManager;
        if (cameraManager == null)
        {
            throw new InvalidOperationException("Open cameras are expected.");
        }

        // A null MethodComputer means no measurement is running, so the toggle starts one;
        // otherwise it stops the running one.
        if (_app.MethodComputer == null)
        {
            // Start is skipped while a recording is still saving; this matches the check in the
            // start handler but returns quietly instead of throwing.
            if (cameraManager.IsRecording)
            {
                Log.Warn("Cannot start measurement when buffered images are still saving.");
                return;
            }

            await _startMeasurementHandler.Handle(new StartMeasurement(), cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await _stopMeasurementHandler.Handle(new StopMeasurement(), cancellationToken).ConfigureAwait(false);
        }
    }
}
