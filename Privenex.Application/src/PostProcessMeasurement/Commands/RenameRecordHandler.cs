/*
 * Renames a saved record of an offline method in the 2D or 3D repository. If the app has that
 * record open, the method is closed before the rename. Afterwards it is loaded again under the new
 * name and reopened, so the open method keeps matching the stored record.
 */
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
    public class RenameRecordHandler : IQueueableRequestHandler<RenameRecord>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public RenameRecordHandler(
            IDomainApp app,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public Task Handle(RenameRecord request, CancellationToken cancellationToken)
        {
            var reloadOpenMethod = false;
            // All four conditions must hold: a method is open, the request's identity check
            // passes, it is an OfflineMethod, and its RecordName equals the old name. Any other
            // open method is left untouched.
            if (_app.Method != null && request.TryGetMethodIdentity(_app, out Method method) &&
                method is OfflineMethod offlineMethod && offlineMethod.RecordName == request.OldRecordName)
            {
                _app.CloseMethod();
                reloadOpenMethod = true;
            }

            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodId);
            // If Rename throws, a method closed above stays closed, because the reopen step below
            // is never reached.
            recordRepository.Rename(request.OldRecordName, request.NewRecordName);

            if (reloadOpenMethod)
            {
                // Loaded by the new name, because after Rename the record is stored under that
                // name.
                var reloadedMethod = recordRepository.Load(request.NewRecordName);
                _app.OpenMethod(reloadedMethod);
            }

            return Task.CompletedTask;
        }
    }
}
