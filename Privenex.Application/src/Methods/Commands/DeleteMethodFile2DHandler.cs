/*
 * Binds the shared method-deletion logic to 2D. The constructor takes the 2D realtime and offline
 * repositories and the 2D calibration-reference cache and passes them to the base class closed
 * over `Calibration2D`. `Handle` only forwards the `DeleteMethodFile2D` request, so all deletion
 * rules live in the base class.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Application.Requests.Methods.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles method files deletion.
    /// </summary>
    public class DeleteMethodFile2DHandler : 
        DeleteMethodFileHandlerBase<Calibration2D>, 
        IQueueableRequestHandler<DeleteMethodFile2D>
    {
        /// <summary>
        /// Constructor for <see cref="DeleteMethodFile2DHandler"/>.
        /// </summary>
        public DeleteMethodFile2DHandler(
            IRealtimeMethod2dRepository realtimeMethodRepository,
            IOfflineMethod2dRepository offlineMethodRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibrationCache)
            : base(realtimeMethodRepository, offlineMethodRepository, methodsReferencingCalibrationCache)
        {
        }

        /// <inheritdoc cref="IQueueableRequestHandler{TRequest}.Handle" />
        public Task Handle(DeleteMethodFile2D request, CancellationToken cancellationToken)
        {
            // The base `Handle` is protected and takes a `DeleteMethodFileBase`. This public
            // method is the entry point the queueable-request interface exposes for the 2D request
            // type.
            return base.Handle(request, cancellationToken);
        }
    }
}
