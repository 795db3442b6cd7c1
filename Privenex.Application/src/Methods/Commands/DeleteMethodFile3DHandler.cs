/*
 * Binds the shared method-deletion logic to 3D. The constructor takes the 3D realtime and offline
 * repositories and the 3D calibration-reference cache and passes them to the base class closed
 * over `Calibration3D`. `Handle` only forwards the `DeleteMethodFile3D` request, so all deletion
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
    public class DeleteMethodFile3DHandler : 
        DeleteMethodFileHandlerBase<Calibration3D>, 
        IQueueableRequestHandler<DeleteMethodFile3D>
    {
        /// <summary>
        /// Constructor for <see cref="DeleteMethodFile3DHandler"/>.
        /// </summary>
        public DeleteMethodFile3DHandler(
            IRealtimeMethod3dRepository realtimeMethodRepository,
            IOfflineMethod3dRepository offlineMethodRepository,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibrationCache)
            : base(realtimeMethodRepository, offlineMethodRepository, methodsReferencingCalibrationCache)
        {
        }

        /// <inheritdoc cref="IQueueableRequestHandler{TRequest}.Handle" />
        public Task Handle(DeleteMethodFile3D request, CancellationToken cancellationToken)
        {
            // The base `Handle` is protected and takes a `DeleteMethodFileBase`. This public
            // method is the entry point the queueable-request interface exposes for the 3D request
            // type.
            return base.Handle(request, cancellationToken);
        }
    }
}
