/*
 * Binds the calibration reference cache to the 3D realtime and offline method repositories; all
 * lookup and caching logic lives in MethodsReferencingCalibrationCacheBase.
 */
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence.Utility
{
    public class MethodsReferencingCalibration3dCache : MethodsReferencingCalibrationCacheBase, IMethodsReferencingCalibration3dCache
    {
        public MethodsReferencingCalibration3dCache(IRealtimeMethod3dRepository realtimeMethodRepository, IOfflineMethod3dRepository offlineMethodRepository)
            : base(realtimeMethodRepository, offlineMethodRepository)
        { }
    }

}
