/*
 * Removes all saved results of one named record of a method. The Is3D flag picks the 2D or 3D
 * offline-method repository, which is scoped to the method by its id. The call runs synchronously
 * and the returned task is already completed.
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
    public class ClearRecordHandler : IRequestHandler<ClearRecord>
    {
        /// <summary>
        /// Both repositories are stored as the shared base interface, so Handle can pick either one
        /// through a single variable. The constructor still asks for the specific 2D and 3D
        /// interfaces, so each field gets the matching implementation.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public ClearRecordHandler(IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task Handle(ClearRecord request, CancellationToken cancellationToken)
        {
            // Is3D alone decides which storage is touched. The same method id against the other
            // repository addresses a different set of records.
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IRecordRepository recordRepository = repository.CreateRecordRepository(request.MethodId);

            recordRepository.RemoveAllResults(request.RecordName);

            return Task.CompletedTask;
        }
    }
}
