/*
 * Reports whether the open cameras can record at high speed.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries;

public class HaveOpenCamerasHighSpeedRecordingCapabilityHandler : IQueueableRequestHandler<HaveOpenCamerasHighSpeedRecordingCapability, bool>
{

    private readonly IDomainApp _app;

    public HaveOpenCamerasHighSpeedRecordingCapabilityHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task<bool> Handle(HaveOpenCamerasHighSpeedRecordingCapability request, CancellationToken cancellationToken)
    {
        // With no camera manager the null-conditional yields null and the fallback turns it into
        // false, so the query works before any camera is opened.
        return Task.FromResult(_app.CameraManager?.HasHighSpeedRecordingCapability ?? false);
    }
}
