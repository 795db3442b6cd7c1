/*
 * Answers whether the open cameras can be synchronized, returning a completed task because the
 * check runs synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class AreOpenCamerasSynchronizableHandler : IQueueableRequestHandler<AreOpenCamerasSynchronizable, bool>
{
    private readonly IDomainApp _app;

    public AreOpenCamerasSynchronizableHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task<bool> Handle(AreOpenCamerasSynchronizable request, CancellationToken cancellationToken)
    {
        // The short-circuit makes a missing camera manager read as false instead of throwing, so
        // the query can be sent before any camera group is open.
        return Task.FromResult(_app.CameraManager != null && _app.CameraManager.AreCamerasSynchronizable);
    }
}
