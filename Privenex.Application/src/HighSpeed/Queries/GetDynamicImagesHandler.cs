/*
 * Returns the dynamic recorder group's camera images for the requested index as a disposable list,
 * once the group is confirmed open.
 */
namespace Privenex.Application.HighSpeed.Queries;

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utility.QueueableRequest;

public class GetDynamicImagesHandler
  : IQueueableRequestHandler<GetDynamicImages, DisposableList<CameraImageB>>
{
  private readonly IDomainApp _app;

  public GetDynamicImagesHandler(IDomainApp app)
  {
    _app = app;
  }

  public Task<DisposableList<CameraImageB>> Handle(GetDynamicImages request, CancellationToken cancellationToken)
  {
    // A null group and a closed group both throw InvalidOperationException. request.Index is
    // passed on exactly as received.
    if (this._app.DynamicRecorderGroup?.IsOpen != true)
    {
      throw new InvalidOperationException("DynamicRecorderGroup is not open.");
    }

    // Returning the disposable.
    return Task.FromResult(_app.DynamicRecorderGroup.GetImages(request.Index));
  }
}
