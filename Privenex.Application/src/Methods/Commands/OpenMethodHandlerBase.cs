/*
 * Provides shared helpers for handlers that open methods. They load a realtime method, optionally
 * read-only, or an offline record from the 2D or 3D repository, and post-process a method once it
 * is opened. PostOpenMethod registers the method's probe IDs with the ID generator, resets probes
 * whose mapping falls outside the image and reports whether it did so. Derived handlers can reach
 * the offline repositories directly, while the realtime repositories stay private behind
 * LoadRealtimeMethod.
 */
using System;
using System.Linq;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    public abstract class OpenMethodHandlerBase
    {
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IProbeIdGeneratorServiceInternal _probeIdGeneratorService;

        protected OpenMethodHandlerBase(IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            Domain.Repositories.IOfflineMethod2dRepository offlineMethod2dRepository,
            Domain.Repositories.IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService)
        {
            _realtimeMethod2dRepository =
                realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository =
                realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            OfflineMethod2dRepository = offlineMethod2dRepository ??
                                        throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            OfflineMethod3dRepository = offlineMethod3dRepository ??
                                        throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _probeIdGeneratorService = probeIdGeneratorService ??
                                       throw new ArgumentNullException(nameof(probeIdGeneratorService));
        }

        protected IOfflineMethodRepository OfflineMethod2dRepository { get; }
        protected IOfflineMethodRepository OfflineMethod3dRepository { get; }

        /// <summary>
        /// asReadOnly picks LoadAsReadOnly over Load; unlike LoadOfflineMethod, this method does
        /// not check the name against the repository first.
        /// </summary>
        protected RealtimeMethod LoadRealtimeMethod(string methodName, bool is3dMethod, bool asReadOnly)
        {
            var methodRepository = is3dMethod ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            return asReadOnly ? methodRepository.LoadAsReadOnly(methodName) : methodRepository.Load(methodName);
        }

        /// <summary>
        /// Checks that the method exists before creating its record repository and throws
        /// ArgumentException otherwise; the record name is not checked here.
        /// </summary>
        protected OfflineMethod LoadOfflineMethod(string methodName, string recordName, bool is3dMethod)
        {
            var methodRepository = is3dMethod ? OfflineMethod3dRepository : OfflineMethod2dRepository;
            if (!methodRepository.Contains(methodName))
            {
                throw new ArgumentException("Requested method name does not exist in the repository.");
            }

            return methodRepository.CreateRecordRepository(methodName).Load(recordName);
        }

        /// <summary>
        /// Returns true when any probe was moved back because it mapped outside the image, and
        /// false otherwise.
        /// </summary>
        protected bool PostOpenMethod(Method method)
        {
            var ids = method.Probes.Select(item => item.Id);
            _probeIdGeneratorService.SetExistingIds(ids);
            bool probesReset = method.AnyProbeMapsOutsideOfImage();
            if (probesReset)
            {
                method.ResetProbesPositionIfMappingIsOutOfImage();
                // For 3D methods the stereo estimate is cleared along with the reset probe
                // positions.
                if (method.MethodConfig is MethodConfig3D config3D)
                {
                    config3D.StereoEstimateData = null;
                }

                Log.Warn(
                    "One or more probes are mapped outside of image. Their position is reset to center of the first camera image.");
            }

            return probesReset;
        }

        static readonly ILogger Log = LogManager.GetLogger(typeof(OpenMethodHandlerBase));
    }
}
