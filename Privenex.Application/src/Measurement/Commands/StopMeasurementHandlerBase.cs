/*
 * Stops a running realtime measurement. The protected Handle first checks that cameras, a realtime
 * method and a method computer are all present. It then announces the stop, turns off batch
 * computing when the method's measurement config enables it, and asks the domain app to stop the
 * measurement. Last, it reports that recording has stopped. Derived handlers call Handle, which
 * finishes synchronously and returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Common.Services;
using Privenex.Application.Measurement.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;

namespace Privenex.Application.Measurement.Commands;

public abstract class StopMeasurementHandlerBase
{
    private readonly IDomainApp _app;
    private readonly IRealtimeMeasurementNotificationService _notificationService;
    private readonly IBatchMeasurementController _batchMeasurementController;

    protected StopMeasurementHandlerBase(
        IDomainApp app,
        IRealtimeMeasurementNotificationService notificationService,
        IBatchMeasurementController batchMeasurementController)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
        _batchMeasurementController = batchMeasurementController ?? throw new ArgumentNullException(nameof(batchMeasurementController));
    }

    /// <summary>
    /// Each precondition throws InvalidOperationException before any notification is sent, so a
    /// call that fails here changes nothing.
    /// </summary>
    protected Task Handle()
    {
        var cameraManager = _app.CameraManager ?? throw new InvalidOperationException("Cannot stop recording without open cameras.");
        if (_app.Method is not RealtimeMethod method)
        {
            throw new InvalidOperationException("Method must be open.");
        }

        if (_app.MethodComputer == null)
        {
            throw new InvalidOperationException("Computation is not running.");
        }

        _notificationService.NotifyStopping();

        if (method.MeasurementConfig.IsBatchComputingModeEnabled)
        {
            _batchMeasurementController.Deactivate();
        }

        _app.RequestMeasurementStop();

        // When the cameras are recording, the recording-stopped notice is passed as a callback to
        // StopRecording; otherwise it is sent at once, so subscribers get the notice in both
        // cases.
        if (cameraManager.IsRecording)
        {
            cameraManager.StopRecording(() => _notificationService.NotifyRecordingStopped());
        }
        else
        {
            _notificationService.NotifyRecordingStopped();
        }

        return Task.CompletedTask;
    }
}
