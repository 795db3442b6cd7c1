/*
 * Passes a legacy-record migration request, naming the method, the record and the 2D or 3D kind,
 * to the migration service. The migration runs on a thread-pool task so the caller's thread is not
 * held.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Repositories.Services;
using JetBrains.Annotations;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class MigrateLegacyRecordHandler : IQueueableRequestHandler<MigrateLegacyRecord>, IRequestHandler<MigrateLegacyRecord>
    {
        private readonly ILegacyRecordsMigrationService _migrationService;

        public MigrateLegacyRecordHandler(ILegacyRecordsMigrationService migrationService)
        {
            _migrationService = migrationService;
        }

        public async Task Handle(MigrateLegacyRecord request, CancellationToken ct)
        {
            // The token only prevents the task from starting. Once MigrateLegacyRecord begins,
            // cancellation does not interrupt it.
            await Task.Run(() => _migrationService.MigrateLegacyRecord(request.MethodName, request.RecordName, request.Is3D), ct).ConfigureAwait(false);
        }
    }
}
