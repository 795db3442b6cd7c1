/*
 * Reports whether the open cameras can record dynamically.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class HaveOpenCamerasDynamicRecordingCapabilityHandler : IQueueableRequestHandler<HaveOpenCamerasDynamicRecordingCapability, bool>
{

    private readonly IDomainApp _app;

    public HaveOpenCamerasDynamicRecordingCapabilityHandler(IDomainApp app)
    {
        _app = app;
    }
    public Task<bool> Handle(HaveOpenCamerasDynamicRecordingCapability request, CancellationToken cancellationToken)
    {
        // With no camera manager the null-conditional yields null and the fallback turns it into
        // false, so the query works before any camera is opened.
        return Task.FromResult(_app.CameraManager?.HasDynamicRecordingCapability ?? false);
    }
}
