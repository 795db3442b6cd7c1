/*
 * Reports the dynamic recorder group's total image payload size in megabytes as computed by
 * GetTotalImagePayloadSizeMb, and throws when the group is missing or closed.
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
/// Handles a query to get the total image payload size in memory.
/// </summary>
public class GetDynamicTimeMomentMemorySizeMbHandler : IQueueableRequestHandler<GetDynamicTimeMomentMemorySizeMb, double>
{
  /// <summary>
  /// The group is looked up per call, so the size follows the current group rather than one
  /// captured at construction.
  /// </summary>
  private readonly IDomainApp _app;

  public GetDynamicTimeMomentMemorySizeMbHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public Task<double> Handle(GetDynamicTimeMomentMemorySizeMb request, CancellationToken cancellationToken)
    => _app.DynamicRecorderGroup?.IsOpen == true
          ? Task.FromResult(_app.DynamicRecorderGroup.GetTotalImagePayloadSizeMb())
          : throw new InvalidOperationException("DynamicRecorderGroup is not open.");
}
