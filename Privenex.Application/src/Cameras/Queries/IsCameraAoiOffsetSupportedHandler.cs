/*
 * Reports whether the open cameras support an AoI offset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class IsCameraAoiOffsetSupportedHandler : IQueueableRequestHandler<IsCameraAoiOffsetSupported, bool>
{
    private readonly IDomainApp _app;

    public IsCameraAoiOffsetSupportedHandler(IDomainApp app)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task<bool> Handle(IsCameraAoiOffsetSupported request, CancellationToken cancellationToken)
    {
        // The null check comes first, so a missing camera manager gives false instead of an
        // exception and the property is only read when a group is open.
        return Task.FromResult(_app.CameraManager != null && _app.CameraManager.IsAoiOffsetSupported);
    }
}
