/*
 * Stops a running high-speed acquisition on a thread-pool task. It throws when the recorder group
 * is absent or closed.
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
/// Handles a command to stop high-speed acquisition.
/// </summary>
public class StopHighSpeedAcquisitionHandler : IQueueableRequestHandler<StopHighSpeedAcquisition>
{
	private static readonly ILogger Log = LogManager.GetLogger(typeof(StopHighSpeedAcquisitionHandler));

	private readonly IDomainApp _app;

	public StopHighSpeedAcquisitionHandler(IDomainApp app)
	{
	  _app = app;
	}

	/// <inheritdoc/>
	public async Task Handle(StopHighSpeedAcquisition request, CancellationToken ct)
	{
	if (_app.HighSpeedRecorderGroup?.IsOpen != true)
	{
		throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
	}

	  // A stop request for a recorder that is not running is not an error. It logs a warning and
	  // completes normally, so repeated stop requests are harmless.
	  if (_app.HighSpeedRecorderGroup?.IsRunning != true)
	  {
		Log.Warn("High-speed recording stop requested, but the recorder is already stopped.");
		return;
	  }

	  Log.Info("High-speed recording stop requested.");

	  // The token is given only to Task.Run, so it cannot interrupt StopAcquisition once that call
	  // has begun.
	  await Task.Run(() => _app.HighSpeedRecorderGroup.StopAcquisition(), ct).ConfigureAwait(false);
	}
}
