/*
 * Returns how many multi-images the high-speed recorder group has recorded. This is the upper
 * limit SaveHighSpeedRecordHandler checks a requested range against.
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
/// Handles a query to get the number of high-speed recorded images.
/// </summary>
public class GetHighSpeedRecordedImageCountHandler : IQueueableRequestHandler<GetHighSpeedRecordedImageCount, int>
{
  private readonly IDomainApp _app;

  /// <summary>
  /// A missing or closed recorder group makes the query throw instead of returning zero.
  /// </summary>
  public GetHighSpeedRecordedImageCountHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public Task<int> Handle(GetHighSpeedRecordedImageCount request, CancellationToken cancellationToken)
    => _app.HighSpeedRecorderGroup?.IsOpen == true
          ? Task.FromResult(_app.HighSpeedRecorderGroup.RecordedMultiImageCount)
          : throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
}
