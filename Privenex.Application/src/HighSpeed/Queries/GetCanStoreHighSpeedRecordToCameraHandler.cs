/*
 * Reports whether the open high-speed recorder group can store its current record, computed
 * synchronously and returned as a completed task.
 */
namespace Privenex.Application.HighSpeed.Queries;

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Domain.Common;

public class GetCanStoreHighSpeedRecordToCameraHandler : IRequestHandler<GetCanStoreHighSpeedRecordToCamera, bool>
{
  private readonly IDomainApp _app;

  public GetCanStoreHighSpeedRecordToCameraHandler(IDomainApp app)
  {
      this._app = app;
  }

  public Task<bool> Handle(GetCanStoreHighSpeedRecordToCamera request,
      CancellationToken cancellationToken)
  {
      // A null group and a closed group both fail this check and throw InvalidOperationException.
      if (this._app.HighSpeedRecorderGroup?.IsOpen != true)
      {
          throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
      }
        
      return Task.FromResult(this._app.HighSpeedRecorderGroup.CanStoreCurrentRecord());
  }
}
