/*
 * Returns the high-speed recorder group's maximum frame count, but only while the group is open
 * and idle.
 */
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

namespace Privenex.Application.HighSpeed.Queries;

/// <summary>
/// Handles a query to get the maximum number of high-speed frames.
/// </summary>
public class GetHighSpeedMaxFrameCountHandler : IQueueableRequestHandler<GetHighSpeedMaxFrameCount, int>
{
    private readonly IDomainApp _app;

    /// <summary>
    /// The nested conditional resolves three ways. An open, idle group returns GetMaxFrames. An
    /// open, running group throws "is running". A missing or closed group throws "not open",
    /// checked first.
    /// </summary>
    public GetHighSpeedMaxFrameCountHandler(IDomainApp app)
    {
        _app = app;
    }

    /// <inheritdoc/>
    public Task<int> Handle(GetHighSpeedMaxFrameCount request, CancellationToken cancellationToken)
      => _app.HighSpeedRecorderGroup?.IsOpen == true
        ? _app.HighSpeedRecorderGroup.IsRunning
          ? throw new InvalidOperationException("HighSpeedRecorderGroup is running.")
          : Task.FromResult(_app.HighSpeedRecorderGroup.GetMaxFrames())
        : throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
}
