/*
 * Writes the currently open offline method back to its record. The method is taken from the app
 * through the request's identity check. Both the choice of 2D or 3D repository and the record
 * repository key come from the method itself, not from the request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SaveOpenOfflineMethodHandler : IQueueableRequestHandler<SaveOpenOfflineMethod>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public SaveOpenOfflineMethodHandler(IDomainApp app, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task Handle(SaveOpenOfflineMethod request, CancellationToken cancellationToken)
        {
            // Unlike the computation-range and computation-step handlers, which return quietly,
            // this handler treats a failed identity check as an error.
            if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
                throw new InvalidOperationException("Offline method must be open.");

            // method.Is3D picks the repository and method.Id selects the record repository; Save
            // then receives the whole method object.
            var repository = method.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(method.Id);
            recordRepository.Save(method);

            return Task.CompletedTask;
        }
    }
}
