/*
 * Reports the dynamic recorder group's frame-rate range as a CameraFeatureDto. The arguments are
 * maximum, minimum and maximum, so the maximum fps appears in both the first and the third
 * position.
 */
namespace Privenex.Application.HighSpeed.Queries;

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

public class GetDynamicRecorderFpsHandler
  : IQueueableRequestHandler<GetDynamicRecorderFps, CameraFeatureDto>
{
  private readonly IDomainApp _app;

  public GetDynamicRecorderFpsHandler(IDomainApp app)
  {
    _app = app;
  }

  public Task<CameraFeatureDto> Handle(GetDynamicRecorderFps request,
    CancellationToken cancellationToken)
  {

    // Only a null group is rejected here. Unlike the other dynamic handlers, this one does not
    // check whether the group is open or running.
    if (_app.DynamicRecorderGroup == null)
    {
      throw new InvalidOperationException("DynamicRecorderGroup is not initialized.");
    }

    var min = _app.DynamicRecorderGroup.GetFpsMin();
    var max = _app.DynamicRecorderGroup.GetFpsMax();

    return Task.FromResult(new CameraFeatureDto(max,
        min,
        max));
  }
}
