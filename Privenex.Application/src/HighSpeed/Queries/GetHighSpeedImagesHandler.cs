/*
 * Returns the high-speed recorder group's images for the request's index as a DisposableList. It
 * throws when the group is missing or not open.
 */
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;

using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

namespace Privenex.Application.HighSpeed.Queries;

/// <summary>
/// Handles a query to get high-speed images.
/// </summary>
public class GetHighSpeedImagesHandler : IQueueableRequestHandler<GetHighSpeedImages, DisposableList<CameraImageB>>
{
  /// <summary>
  /// The handler does not dispose the returned list; it hands the list to the caller unchanged, so
  /// disposing it is left to the caller.
  /// </summary>
  private readonly IDomainApp _app;

  public GetHighSpeedImagesHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public Task<DisposableList<CameraImageB>> Handle(GetHighSpeedImages request, CancellationToken cancellationToken)
    => _app.HighSpeedRecorderGroup?.IsOpen == true
          ? Task.FromResult(_app.HighSpeedRecorderGroup.GetImages(request.Index))
          : throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
}
