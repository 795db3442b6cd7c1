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
    /// GetCameraCalibrationInfo2DHandler class.
    /// </summary>
    public class GetCameraCalibrationInfo2DHandler : GetCameraCalibrationInfoHandler<Calibration2D>,
        IQueueableRequestHandler<GetCameraCalibrationInfo2D, CalibrationFileInfoDto>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GetCameraCalibrationInfo2DHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration2D"/> repository.</param>
        /// <param name="realtimeMethod2dRepository">The <see cref="IRealtimeMethod2dRepository"/> instance.</param>
        /// <param name="offlineMethod2dRepository">The <see cref="IOfflineMethod2dRepository"/> instance.</param>
        /// <param name="methodsReferencingCalibration2dCache">The <see cref="IMethodsReferencingCalibration2dCache"/> instance.</param>
        /// <param name="domainApp">The application instance.</param>
        public GetCameraCalibrationInfo2DHandler(
            IRepository<Calibration2D> calibrationRepository, 
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IDomainApp domainApp) : base(
                calibrationRepository,
                realtimeMethod2dRepository,
                offlineMethod2dRepository,
                methodsReferencingCalibration2dCache,
                domainApp)
        {
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="GetCameraCalibrationInfo2D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="GetCameraCalibrationInfo2D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The information about the 2D camera calibration.</returns>
        public Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationInfo2D request, CancellationToken cancellationToken)
        {
            // The CancellationToken is dropped here; all work is done in the shared generic base,
            // which accepts any GetCameraCalibrationInfoBase request.
            return Handle(request);
        }
        #endregion
    }
}
