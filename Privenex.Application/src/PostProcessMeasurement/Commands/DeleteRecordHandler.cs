/*
 * Removes a named record from a method's record storage, with Is3D selecting the 2D or 3D
 * repository. Unlike the synchronous clear and delete-results handlers, the removal runs on a
 * thread-pool task. The caller's thread is therefore not held while storage is deleted.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Repositories;
using JetBrains.Annotations;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class DeleteRecordHandler : IRequestHandler<DeleteRecord>, IQueueableRequestHandler<DeleteRecord>
    {
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public DeleteRecordHandler(IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public async Task Handle(DeleteRecord request, CancellationToken ct)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = repository.CreateRecordRepository(request.MethodId);

            // The token only keeps the task from starting if cancellation was already requested.
            // Once Remove is running it completes regardless. ConfigureAwait(false) lets the
            // continuation run on any thread.
            await Task.Run(() => recordRepository.Remove(request.RecordName), ct).ConfigureAwait(false);
        }
    }
}
