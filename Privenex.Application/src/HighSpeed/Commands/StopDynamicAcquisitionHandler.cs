/*
 * Logs the request and then stops the dynamic recorder group's acquisition on a thread-pool task,
 * throwing if the group is absent or not open.
 */
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using Utility.QueueableRequest;

using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to stop dynamic acquisition.
/// </summary>
public class StopDynamicAcquisitionHandler : IQueueableRequestHandler<StopDynamicAcquisition>
{
	private static readonly ILogger Log = LogManager.GetLogger(typeof(StopDynamicAcquisitionHandler));

	private readonly IDomainApp _app;

	public StopDynamicAcquisitionHandler(IDomainApp app)
	{
	  _app = app;
	}

	/// <inheritdoc/>
	public async Task Handle(StopDynamicAcquisition request, CancellationToken ct)
	{
	if (_app.DynamicRecorderGroup?.IsOpen != true)
	{
		throw new InvalidOperationException("DynamicRecorderGroup is not open.");
	}	  

	  // Unlike the high-speed stop, this handler does not check IsRunning; StopAcquisition is
	  // called whenever the group is open.
	  Log.Info("Dynamic recording stop requested.");

	  // The token only prevents the task from starting; StopAcquisition itself receives no token.
	  await Task.Run(() => _app.DynamicRecorderGroup.StopAcquisition(), ct).ConfigureAwait(false);
	}
}
