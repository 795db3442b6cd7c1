using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.HighSpeed.Queries;

/// <summary>
/// Handles a query to check if internal storage is supported by the high speed camera.
/// </summary>
public class GetIsHighSpeedStorageSupportedHandler : IRequestHandler<GetIsHighSpeedStorageSupported, bool>
{
  /// <summary>
  /// Gives access to the high-speed recorder group whose storage support is queried.
  /// </summary>
  private readonly IDomainApp _app;

  public GetIsHighSpeedStorageSupportedHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public Task<bool> Handle(GetIsHighSpeedStorageSupported request, CancellationToken cancellationToken)
    => _app.HighSpeedRecorderGroup?.IsOpen == true
          ? Task.FromResult(_app.HighSpeedRecorderGroup.IsInternalStorageSupported)
          : throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
}
