/*
 * Binds the calibration reference cache to the 2D realtime and offline method repositories; all
 * lookup and caching logic lives in MethodsReferencingCalibrationCacheBase.
 */
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence.Utility
{
    public class MethodsReferencingCalibration2dCache : MethodsReferencingCalibrationCacheBase, IMethodsReferencingCalibration2dCache
    {
        public MethodsReferencingCalibration2dCache(IRealtimeMethod2dRepository realtimeMethodRepository, IOfflineMethod2dRepository offlineMethodRepository)
            : base(realtimeMethodRepository, offlineMethodRepository)
        { }
    }
}
