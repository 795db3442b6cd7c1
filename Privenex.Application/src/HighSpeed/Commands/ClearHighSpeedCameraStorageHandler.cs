/*
 * Erases the high-speed recorder group's internal storage on a thread-pool task, but only after
 * checking that the group exists and reports itself open.
 */
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to clear high-speed camera storage.
/// </summary>
public class ClearHighSpeedCameraStorageHandler : IRequestHandler<ClearHighSpeedCameraStorage>
{
	private readonly IDomainApp _app;

	public ClearHighSpeedCameraStorageHandler(IDomainApp app)
	{
	  _app = app;
	}

	/// <inheritdoc/>
	public async Task Handle(ClearHighSpeedCameraStorage request, CancellationToken cancellationToken)
	{
	  // A null group fails this test as well, because a null IsOpen is not equal to true.
	  if (_app.HighSpeedRecorderGroup?.IsOpen != true)
	  {
		throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
	  }

	  // The token only stops the task from starting; once EraseInternalStorage is running it gets
	  // no token.
	  await Task.Run(() => _app.HighSpeedRecorderGroup.EraseInternalStorage(), cancellationToken);
	}
}
