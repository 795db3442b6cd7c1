/*
 * Asks the high-speed recorder group to store its current record on the camera, doing so on a
 * thread-pool task after checking the group is open.
 */
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.HighSpeed.Commands;

/// <summary>
/// Handles a command to store high-speed record to camera.
/// </summary>
public class StoreHighSpeedRecordToCameraHandler : IRequestHandler<StoreHighSpeedRecordToCamera>
{
  private readonly IDomainApp _app;

  public StoreHighSpeedRecordToCameraHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public async Task Handle(StoreHighSpeedRecordToCamera request, CancellationToken cancellationToken)
  {
    // A missing group and a closed group both fail here with the same message.
    if (_app.HighSpeedRecorderGroup?.IsOpen != true)
    {
      throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
    }

    // StoreCurrentRecord takes no token; cancellation only stops a task that has not started yet.
    await Task.Run(() => _app.HighSpeedRecorderGroup.StoreCurrentRecord(), cancellationToken);
  }
}
