/*
 * Handles the queueable rename-method request. The request's 3D flag picks one realtime
 * repository, one offline repository and one calibration-reference cache. The stored method is
 * renamed in whichever of the two repositories contains the old id, and then that cache is
 * invalidated. A method present in both repositories is renamed in both. A method present in
 * neither leaves the repositories untouched, yet the cache is still invalidated and the rename
 * still logged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;

using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class RenameMethodHandler : IQueueableRequestHandler<Application.Requests.Methods.Commands.RenameMethod>, IRequestHandler<Application.Requests.Methods.Commands.RenameMethod>
    {
        public RenameMethodHandler(
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Domain.Calibrations.Calibration2D> calibration2dRepository,
            IRepository<Domain.Calibrations.Calibration3D> calibration3dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache)
        {
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _methodsReferencingCalibration2dCache = methodsReferencingCalibration2dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration2dCache));
            _methodsReferencingCalibration3dCache = methodsReferencingCalibration3dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration3dCache));
        }

        public Task Handle(Application.Requests.Methods.Commands.RenameMethod request, CancellationToken cancellationToken)
        {
            // A null request is rejected up front because the first thing read from it is Is3D.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Update method in the repository
            IRealtimeMethodRepository realtimeMethodRepository = (request.Is3D) ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            IOfflineMethodRepository offlineMethodRepository = (request.Is3D) ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache = (request.Is3D) ? _methodsReferencingCalibration3dCache : _methodsReferencingCalibration2dCache;

            // Each repository is checked on its own, so the rename applies to whichever of them
            // holds the old id, or to both.
            if (realtimeMethodRepository.Contains(request.MethodId))
            {
                realtimeMethodRepository.Rename(request.MethodId, request.NewMethodId);
            }

            if (offlineMethodRepository.Contains(request.MethodId))
            {
                offlineMethodRepository.Rename(request.MethodId, request.NewMethodId);
            }

            // Invalidate cache of methods
            methodsReferencingCalibrationCache.InvalidateCache();

            // The cache has just been invalidated whether or not either repository matched. Any
            // cached list of methods referencing a calibration, which might still hold the old id,
            // is therefore dropped.
            Log.Info($"Method '{request.MethodId}' renamed to '{request.NewMethodId}'.");
            return Task.CompletedTask;
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(RenameMethodHandler));
        
        /// <summary>
        /// The 2D and 3D repositories are held through their shared base interfaces, so Handle can
        /// choose between them with a single conditional.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration2dCache;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration3dCache;
    }
}
