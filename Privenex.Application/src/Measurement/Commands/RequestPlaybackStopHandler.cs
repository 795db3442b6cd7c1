/*
 * Handles a queued playback-stop request by forwarding it to the open camera manager and
 * completing synchronously. If no camera manager is available it throws instead of ignoring the
 * request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Commands;

public class RequestPlaybackStopHandler
    : IQueueableRequestHandler<RequestPlaybackStop>, IRequestHandler<RequestPlaybackStop>
{
    private readonly IDomainApp _app;

    public RequestPlaybackStopHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(RequestPlaybackStop request, CancellationToken cancellationToken)
    {
        var cam = _app.CameraManager
                  ?? throw new NullReferenceException(
                      $"{nameof(_app.CameraManager)}");

        // Only the stop is requested here; the returned task is already completed, so callers
        // don't wait for playback to end.
        cam.RequestPlaybackStop();

        return Task.CompletedTask;
    }
}
