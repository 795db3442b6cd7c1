/*
 * Handles the MercuryRt save-video command by passing the path, codec and frame rate to
 * RemoteSaveVideoHandlerBase.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Domain;
using Privenex.Domain.Common;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt;

public class SaveVideoHandler(IDomainApp app, IAppFilePaths appFilePaths, IRawVideoWriterService videoWriterService)
    : RemoteSaveVideoHandlerBase(app, appFilePaths, videoWriterService), IApiCommandHandler<MercuryRtSaveVideo>
{
    public Task Handle(MercuryRtSaveVideo request, CancellationToken cancellationToken)
    {
        // Any value returned by the base Handle is ignored, and this method returns an already
        // completed task.
        Handle(request.VideoPath, request.Codec, request.FramesPerSecond, cancellationToken);
        return Task.CompletedTask;
    }

    protected override bool HandleOnBackground => false;
}
