using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Represents the IsAnyCalibrationOfflineOnlyHandler class.
    /// </summary>
    public class IsAnyCalibrationOfflineOnlyHandler : IQueueableRequestHandler<IsAnyCalibrationOfflineOnly, bool>
    {
        #region Fields
        /// <summary>
        /// 2D and 3D repositories share one interface type, so each field is assigned from the
        /// matching dimension-specific constructor parameter.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IsAnyCalibrationOfflineOnlyHandler"/> class.
        /// </summary>
        /// <param name="realtimeMethod2dRepository">The <see cref="IRealtimeMethod2dRepository"/> instance.</param>
        /// <param name="realtimeMethod3dRepository">The <see cref="IRealtimeMethod3dRepository"/> instance.</param>
        /// <param name="offlineMethod2dRepository">The <see cref="IOfflineMethod2dRepository"/> instance.</param>
        /// <param name="offlineMethod3dRepository">The <see cref="IOfflineMethod3dRepository"/> instance.</param>
        /// <param name="calibration2dRepository">The <see cref="Calibration2D"/> repository.</param>
        /// <param name="calibration3dRepository">The <see cref="Calibration3D"/> repository.</param>
        public IsAnyCalibrationOfflineOnlyHandler(
            IRealtimeMethod2dRepository realtimeMethod2dRepository, 
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Calibration2D> calibration2dRepository,
            IRepository<Calibration3D> calibration3dRepository)
        {
            // Each dependency is null-checked, so a wiring error fails at construction rather than
            // partway through a query.
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _calibration2dRepository = calibration2dRepository ?? throw new ArgumentNullException(nameof(calibration2dRepository));
            _calibration3dRepository = calibration3dRepository ?? throw new ArgumentNullException(nameof(calibration3dRepository));
        }
        #endregion

        #region Function members

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="request">The <see cref="IsAnyCalibrationOfflineOnly"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if any calibration that is not a part of realtime method is a part of offline method.</returns>
        public Task<bool> Handle(IsAnyCalibrationOfflineOnly request, CancellationToken cancellationToken)
        {
            // Is3D picks the realtime, the offline and the calibration repository together, so a
            // name is only ever checked against methods of its own dimension.
            var realtimeRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // FindAll is assumed to give calibration names that can be passed straight to the
            // method repositories' Contains.
            var calibrationNames = request.Is3D ? _calibration3dRepository.FindAll() : _calibration2dRepository.FindAll();

            // The loop returns at the first match. With no calibrations it returns false.
            foreach (var item in calibrationNames)
            {
                // Offline-only means used by an offline method and by no realtime method; a
                // calibration used by both does not count.
                if (!realtimeRepository.Contains(item) && offlineRepository.Contains(item))
                {
                    return Task.FromResult(true);
                }
            }
            // No calibration is offline-only, including the case where there are no calibrations
            // at all.
            return Task.FromResult(false);
        }
        #endregion
    }
}
