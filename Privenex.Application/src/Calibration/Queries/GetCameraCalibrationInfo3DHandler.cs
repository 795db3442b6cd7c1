using Privenex.Application.Requests.Calibration.Queries;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// GetCameraCalibrationInfo3DHandler class.
    /// </summary>
    public class GetCameraCalibrationInfo3DHandler : GetCameraCalibrationInfoHandler<Calibration3D>,
        IQueueableRequestHandler<GetCameraCalibrationInfo3D, CalibrationFileInfoDto>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GetCameraCalibrationInfo3DHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration3D"/> repository.</param>
        /// <param name="realtimeMethod3dRepository">The <see cref="IRealtimeMethod3dRepository"/> instance.</param>
        /// <param name="offlineMethod3dRepository">The <see cref="IOfflineMethod3dRepository"/> instance.</param>
        /// <param name="methodsReferencingCalibration3dCache">The <see cref="IMethodsReferencingCalibration3dCache"/> instance.</param>
        /// <param name="domainApp">The application instance.</param>
        public GetCameraCalibrationInfo3DHandler(
            IRepository<Calibration3D> calibrationRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache,
            IDomainApp domainApp) : base(
                calibrationRepository,
                realtimeMethod3dRepository,
                offlineMethod3dRepository,
                methodsReferencingCalibration3dCache,
                domainApp)
        {
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="GetCameraCalibrationInfo3D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="GetCameraCalibrationInfo3D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The information about the 3D camera calibration.</returns>
        public Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationInfo3D request, CancellationToken cancellationToken)
        {
            // The CancellationToken is dropped here; all work is done in the shared generic base,
            // which accepts any GetCameraCalibrationInfoBase request.
            return Handle(request);
        }
        #endregion
    }
}
