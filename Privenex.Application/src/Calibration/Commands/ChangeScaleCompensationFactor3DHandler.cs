using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>
    /// Represents the ChangeScaleCompensationFactor3DHandler class.
    /// </summary>
    public class ChangeScaleCompensationFactor3DHandler : ChangeScaleCompensationFactorHandlerBase<Calibration3D>,
        IQueueableRequestHandler<ChangeScaleCompensationFactor3D>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeScaleCompensationFactor3DHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration3D"/> repository.</param>
        public ChangeScaleCompensationFactor3DHandler(IRepository<Calibration3D> calibrationRepository) : base(calibrationRepository)
        {
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="ChangeScaleCompensationFactor3D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="ChangeScaleCompensationFactor3D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task.</returns>
        public Task Handle(ChangeScaleCompensationFactor3D request, CancellationToken cancellationToken)
        {
            // The CancellationToken is dropped here; load, change and save are done in the shared
            // base.
            return Handle(request);
        }
        #endregion
    }
}
