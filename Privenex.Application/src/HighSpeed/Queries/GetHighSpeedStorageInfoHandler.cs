/*
 * Collects the internal storage segment info of each recorder in the high-speed group into a
 * jagged array. The outer array has one entry per recorder.
 */
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;

using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.HighSpeed.Queries;

/// <summary>
/// Handles a query to get high-speed storage info.
/// </summary>
public class GetHighSpeedStorageInfoHandler : IRequestHandler<GetHighSpeedStorageInfo, string[][]>
{
  private readonly IDomainApp _app;

  public GetHighSpeedStorageInfoHandler(IDomainApp app)
  {
    _app = app;
  }

  /// <inheritdoc/>
  public Task<string[][]> Handle(GetHighSpeedStorageInfo request, CancellationToken cancellationToken)
  {
    if (_app.HighSpeedRecorderGroup?.IsOpen != true)
    {
      throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
    }

    // The count is read once, so the array length and the loop bound agree. With zero recorders,
    // an empty outer array is returned.
    int recorderCount = _app.HighSpeedRecorderGroup.RecorderCount;
    string[][] storageInfo = new string[recorderCount][];

    for (int i = 0; i < recorderCount; i++)
    {
      // Entry i holds exactly what GetInternalStorageSegmentInfo returns for recorder i; its
      // length and contents are left as they come.
      storageInfo[i] = _app.HighSpeedRecorderGroup.GetInternalStorageSegmentInfo(i);
    }

    return Task.FromResult(storageInfo);
  }
}
