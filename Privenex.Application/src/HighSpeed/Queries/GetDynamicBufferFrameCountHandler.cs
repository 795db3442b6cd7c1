/*
 * Returns the dynamic recorder group's maximum buffer size in frames, computed synchronously and
 * returned as a completed task.
 */
namespace Privenex.Application.HighSpeed.Queries;

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

public class GetDynamicBufferFrameCountHandler
  : IQueueableRequestHandler<GetDynamicBufferFrameCount, int>
{
  private readonly IDomainApp _app;

  public GetDynamicBufferFrameCountHandler(IDomainApp app)
  {
    this._app = app;
  }

  public Task<int> Handle(GetDynamicBufferFrameCount request,
    CancellationToken cancellationToken)
  {
    // The group must exist, be open and not be running; each violated condition throws
    // InvalidOperationException.
    if (this._app.DynamicRecorderGroup?.IsOpen != true)
    {
      throw new InvalidOperationException("DynamicRecorderGroup is not open.");
    }
    if (this._app.DynamicRecorderGroup.IsRunning)
    {
      throw new InvalidOperationException("DynamicRecorderGroup is running.");
    }
    return Task.FromResult(this._app.DynamicRecorderGroup.GetBufferSizeMaxFrames());
  }
}
