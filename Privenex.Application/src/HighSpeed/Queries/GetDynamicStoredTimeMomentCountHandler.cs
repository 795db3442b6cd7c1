/*
 * Returns how many time moments the dynamic recorder group holds in memory. This is the same count
 * that SaveDynamicRecordHandler uses as the range limit.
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
/// Handles a query to get the number of time moments stored in memory.
/// </summary>
public class GetDynamicStoredTimeMomentCountHandler : IQueueableRequestHandler<GetDynamicStoredTimeMomentCount, int>
{
  /// <summary>
  /// The group is read from the app on every query, so the answer reflects the group at the moment
  /// of the call; a null or closed group throws.
  /// </summary>
  private readonly IDomainApp _app;

	public GetDynamicStoredTimeMomentCountHandler(IDomainApp app)
	{
	  _app = app;
	}

	/// <inheritdoc/>
	public Task<int> Handle(GetDynamicStoredTimeMomentCount request, CancellationToken cancellationToken)
	  => _app.DynamicRecorderGroup?.IsOpen == true
	        ? Task.FromResult(_app.DynamicRecorderGroup.StoredMultiImageCount)
	        : throw new InvalidOperationException("DynamicRecorderGroup is not open.");
}
