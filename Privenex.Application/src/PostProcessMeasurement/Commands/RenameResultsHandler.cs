/*
 * Renames one results set inside a saved record, then brings the open offline method in line with
 * it. The rename in the repository comes first. The ResultsInfo is replaced only when the open
 * method is the same record and its ResultsInfo names the old results set. Unlike renaming a
 * record, the method is neither closed nor reloaded.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class RenameResultsHandler : IQueueableRequestHandler<RenameResults>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public RenameResultsHandler(
            IDomainApp app,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public Task Handle(RenameResults request, CancellationToken cancellationToken)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodId);
            recordRepository.RenameResults(request.RecordName, request.OldResultsName, request.NewResultsName);

            // This update runs after the repository rename, so if RenameResults throws, the open
            // method keeps the old name.
            if (_app.Method != null && request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method) &&
                method.RecordName == request.RecordName)
            {
                // The null-conditional makes a method with no ResultsInfo skip the update instead
                // of throwing.
                if (method.ResultsInfo?.ResultsName == request.OldResultsName)
                {
                    // A new ResultsInfo is built rather than changed in place. Only the name
                    // differs; the point-data, input-values and custom-values file paths are
                    // carried over as they were.
                    method.ResultsInfo = new ResultsInfo(request.NewResultsName, method.ResultsInfo.PointDataFilePath,
                        method.ResultsInfo.InputValuesFilePath, method.ResultsInfo.CustomValuesFilePath);
                }
            }

            return Task.CompletedTask;
        }
    }
}
