/*
 * Deletes a 3D calibration together with the 3D methods that reference it. The shared deletion
 * base drives the sequence, and this subclass supplies a 3D method-deletion handler for removing
 * each dependent method.
 */
using Utility.QueueableRequest;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Methods.Commands;
using Privenex.Domain.Utilities;
using Privenex.Application.Requests.Calibration.Commands;

namespace Privenex.Application.Calibration.Commands
{
    public class DeleteCalibrationFile3DHandler : DeleteCalibrationFileHandlerBase<Calibration3D>, IQueueableRequestHandler<DeleteCalibrationFile3D>
    {
        private readonly DeleteMethodFile3DHandler _deleteMethodFileHandler;

        public DeleteCalibrationFile3DHandler(IRealtimeMethod3dRepository realtimeMethodRepository, IOfflineMethod3dRepository offlineMethodRepository, IRepository<Calibration3D> calibrationRepository, IMethodsReferencingCalibration3dCache methodsReferencingCalibrationCache)
            : base(calibrationRepository, methodsReferencingCalibrationCache)
        {
            // Built in place rather than injected. It is given the same referencing cache instance
            // that the base invalidates once the calibration is gone.
            _deleteMethodFileHandler = new DeleteMethodFile3DHandler(realtimeMethodRepository, offlineMethodRepository, methodsReferencingCalibrationCache);
        }

        /// <summary>
        /// Satisfies the queueable handler interface by forwarding to the protected base Handle.
        /// </summary>
        public Task Handle(DeleteCalibrationFile3D request, CancellationToken cancellationToken)
            => base.Handle(request, cancellationToken);

        protected override async Task DeleteMethod(string methodId, CancellationToken cancellationToken)
        {
            // Each method ID is wrapped in a DeleteMethodFile3D request; the continuation resumes
            // on the captured context.
            await _deleteMethodFileHandler.Handle(new DeleteMethodFile3D(methodId), cancellationToken).ConfigureAwait(true);
        }
    }
}
