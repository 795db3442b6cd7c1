/*
 * Deletes a single named results set of a record, with Is3D selecting the 2D or 3D repository and
 * MethodId scoping it to one method. The deletion runs synchronously and the returned task is
 * already completed.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Repositories;
using JetBrains.Annotations;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class DeleteSavedResultsHandler : IRequestHandler<DeleteSavedResults>
    {
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public DeleteSavedResultsHandler(IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task Handle(DeleteSavedResults request, CancellationToken cancellationToken)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = repository.CreateRecordRepository(request.MethodId);

            // Both names are passed, so only the results set named by ResultsName is targeted.
            // This is narrower than RemoveAllResults, which takes only the record name.
            recordRepository.RemoveResults(request.RecordName, request.ResultsName);

            return Task.CompletedTask;
        }
    }
}
