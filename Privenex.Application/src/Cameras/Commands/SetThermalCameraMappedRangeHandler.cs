/*
 * Applies a requested mapped temperature range to the thermal cameras of the domain app's camera
 * manager, synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands;

public class SetThermalCameraMappedRangeHandler : IQueueableRequestHandler<SetThermalCameraMappedRange>
{
    private readonly IDomainApp _app;

    public SetThermalCameraMappedRangeHandler(IDomainApp app)
    {
        this._app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(SetThermalCameraMappedRange request, CancellationToken cancellationToken)
    {
        // A missing camera manager is reported as NullReferenceException carrying the member name.
        if (this._app.CameraManager is null)
        {
            throw new NullReferenceException(nameof(this._app.CameraManager));
        }

        // Rejects the request when the manager has no thermal cameras, before any range is set.
        if (!this._app.CameraManager.HasThermalCameras)
        {
            throw new InvalidOperationException($"There is no thermal camera available to set the range to.");
        }

        this._app.CameraManager.SetMappedTemperatureRange(request.MappedTemperatureRange);

        // The work is done synchronously, so an already completed task is returned; the
        // cancellation token is not used.
        return Task.CompletedTask;
    }
}
