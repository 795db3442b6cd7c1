/*
 * Creates a new realtime method from the command's method config and camera setup DTOs. A single
 * `is3d` flag, taken from whether the config is a `Method3dConfigDto`, picks the 3D or 2D realtime
 * repository, offline repository and calibration-reference cache together. The name is checked
 * against both repositories of that dimension before anything is converted or saved. After the
 * save the cache is invalidated so it reflects the new method. The work runs synchronously, and a
 * completed task is returned.
 */
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using System;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles method creation.
    /// </summary>
    public class CreateMethodHandler : IQueueableRequestHandler<CreateMethodCommand>
    { 
        /// <summary>
        /// The six fields are typed by the shared interfaces. The constructor takes the 2D- and
        /// 3D-specific interfaces, so `Handle` can choose any pair with one boolean.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration2dCache;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration3dCache;

        /// <summary>
        /// Constructor for <see cref="CreateMethodHandler" />.
        /// </summary>
        public CreateMethodHandler(
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache)
        {
            // Each dependency is checked here, so a missing registration fails when the handler is
            // built, not in the middle of a request.
            _realtimeMethod2dRepository = realtimeMethod2dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ?? throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _methodsReferencingCalibration2dCache = methodsReferencingCalibration2dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration2dCache));
            _methodsReferencingCalibration3dCache = methodsReferencingCalibration3dCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibration3dCache));
        }

        /// <inheritdoc />
        public Task Handle(CreateMethodCommand request, System.Threading.CancellationToken cancellationToken)
        {
            // Any config that is not a `Method3dConfigDto` is treated as 2D.
            bool is3d = request.MethodConfig is Method3dConfigDto;
            IRealtimeMethodRepository realtimeMethodRepository = is3d ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            IOfflineMethodRepository offlineMethodRepository = is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache = is3d ? _methodsReferencingCalibration3dCache : _methodsReferencingCalibration2dCache;

            // Both name checks run before any conversion or save, so a clash throws with nothing
            // written. Only the repositories of the chosen dimension are searched.
            if (realtimeMethodRepository.Contains(request.MethodConfig.MethodName))
                throw new InvalidOperationException("The requested method name conflicts with an existing realtime method.");

            if (offlineMethodRepository.Contains(request.MethodConfig.MethodName))
                throw new InvalidOperationException("The requested method name conflicts with an existing offline method.");

            var methodConfig = MethodAssembler.MethodConfigDtoToDomain(request.MethodConfig);
            var cameraSetup = MethodAssembler.CameraSetupDtoToDomain(request.CameraSetup);
            // The new method is always a realtime method, even though its name was also checked
            // against offline methods.
            var method = new Domain.Methods.RealtimeMethod(methodConfig, cameraSetup);

            realtimeMethodRepository.Save(method);

            // The cache is invalidated only after the save succeeds. If `Save` throws, the cache
            // is left as it was.
            methodsReferencingCalibrationCache.InvalidateCache();

            return Task.CompletedTask;
        }
    }
}
