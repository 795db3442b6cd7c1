/*
 * Deletes a 2D calibration and every 2D method that references it by plugging a 2D method-deletion
 * handler into the shared deletion base. The base fixes the order of the work; this class only
 * supplies how one method is removed.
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
    public class DeleteCalibrationFile2DHandler : DeleteCalibrationFileHandlerBase<Calibration2D>, IQueueableRequestHandler<DeleteCalibrationFile2D>
    {
        private readonly DeleteMethodFile2DHandler _deleteMethodFileHandler;

        public DeleteCalibrationFile2DHandler(IRealtimeMethod2dRepository realtimeMethodRepository, IOfflineMethod2dRepository offlineMethodRepository, IRepository<Calibration2D> calibrationRepository, IMethodsReferencingCalibration2dCache methodsReferencingCalibrationCache)
            : base(calibrationRepository, methodsReferencingCalibrationCache)
        {
            // The method-deletion handler is constructed here directly. It shares the same
            // referencing cache instance that the base invalidates after the deletion.
            _deleteMethodFileHandler = new DeleteMethodFile2DHandler(realtimeMethodRepository, offlineMethodRepository, methodsReferencingCalibrationCache);
        }

        /// <summary>
        /// Public entry point required by the queueable interface; it forwards to the protected
        /// Handle of the base.
        /// </summary>
        public Task Handle(DeleteCalibrationFile2D request, CancellationToken cancellationToken)
            => base.Handle(request, cancellationToken);

        protected override async Task DeleteMethod(string methodId, CancellationToken cancellationToken)
        {
            // ConfigureAwait(true) resumes on the captured context after each method deletion
            // completes.
            await _deleteMethodFileHandler.Handle(new DeleteMethodFile2D(methodId), cancellationToken).ConfigureAwait(true);
        }
    }
}
