/*
 * Deletes stored offline data for a method: either the whole method or only its recorded results.
 * The request chooses between the 2D and 3D offline repositories. The work runs synchronously and
 * an already completed task is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ClearMethodHandler : IQueueableRequestHandler<ClearMethod>
    {
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public ClearMethodHandler(IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod2dRepository =
                offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository =
                offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task Handle(ClearMethod request, CancellationToken ct)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // Clearing results only goes through the method's record repository and keeps the
            // method itself in place; otherwise the whole method is removed from the repository.
            if (request.IsClearResultsOnly)
            {
                repository.CreateRecordRepository(request.MethodId).RemoveAllResults();
            }
            else
            {
                repository.Remove(request.MethodId);
            }

            return Task.CompletedTask;
        }
    }
}
