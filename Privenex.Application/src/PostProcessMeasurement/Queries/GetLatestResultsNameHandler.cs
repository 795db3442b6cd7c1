/*
 * Looks up the latest results folder name for one record of an offline method, choosing the 2D or
 * 3D method repository by the request's Is3D flag.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
  public class GetLatestResultsNameHandler: IQueueableRequestHandler<GetLatestResultsName, string>
  {
    private readonly IOfflineMethodRepository _offlineMethod2dRepository;
    private readonly IOfflineMethodRepository _offlineMethod3dRepository;

    /// <summary>
    /// Both repositories are held under the shared IOfflineMethodRepository type, so Handle can use
    /// either through one code path.
    /// </summary>
    public GetLatestResultsNameHandler(IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
    {
      _offlineMethod2dRepository = offlineMethod2dRepository;
      _offlineMethod3dRepository = offlineMethod3dRepository;
    }

    public Task<string> Handle(GetLatestResultsName request, CancellationToken cancellationToken)
    {
      // The chosen repository builds a record repository for the method id, which then resolves
      // the folder name for the record id; that string is returned as is.
      var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

      return Task.FromResult(repository
        .CreateRecordRepository(request.MethodId)
        .GetLatestResultsFolderName(request.RecordId));
    }
  }
}
