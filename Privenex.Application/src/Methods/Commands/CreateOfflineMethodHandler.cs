/*
 * Creates and saves a new, empty offline method from a DTO configuration. Whether the config is a
 * Method3dConfigDto selects the 2D or the 3D set of repositories and the matching calibration
 * reference cache. The method name must not already be used by an offline or a realtime method of
 * that dimension. The DTOs are then converted to domain objects, and the offline repository
 * supplies a new record folder. A calibration is built from the precomputed calibrations, the
 * factory creates the empty method, the method is saved, and the cache is invalidated.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using Privenex.Domain.Methods;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Methods.Commands
{
    public class CreateOfflineMethodHandler : IQueueableRequestHandler<CreateOfflineMethodCommand>
    {
        /// <summary>
        /// These fields are typed by the shared base interfaces, so Handle can put either the 2D or
        /// the 3D instance into a single local variable.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibration2dCache;
        private readonly IMethodsReferencingCalibration3dCache _methodsReferencingCalibration3dCache;
        private readonly OfflineMethodFactory _methodFactory;

        public CreateOfflineMethodHandler(
                IOfflineMethod2dRepository offlineMethod2dRepository,
                IOfflineMethod3dRepository offlineMethod3dRepository,
                IRealtimeMethod2dRepository realtimeMethod2dRepository,
                IRealtimeMethod3dRepository realtimeMethod3dRepository,
                IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
                IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache,
                OfflineMethodFactory methodFactory)
        {
            // Dependencies are stored without null checks, so a null dependency only shows up when
            // Handle uses it.
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _methodsReferencingCalibration2dCache = methodsReferencingCalibration2dCache;
            _methodsReferencingCalibration3dCache = methodsReferencingCalibration3dCache;
            _methodFactory = methodFactory;
        }

        public Task Handle(CreateOfflineMethodCommand request, CancellationToken cancellationToken)
        {
            // Any config type other than Method3dConfigDto is treated as 2D.
            bool is3d = request.MethodConfig is Method3dConfigDto;

            var realtimeRepo = is3d ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineRepo = is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var methodReferencingCacheFor2dOr3DCalibration = is3d ? _methodsReferencingCalibration3dCache : _methodsReferencingCalibration2dCache;

            // Names are checked only against methods of the same dimension, so a 2D and a 3D
            // method with the same name are not rejected here. Both checks throw before anything
            // is converted or saved.
            if (offlineRepo.Contains(request.MethodConfig.MethodName))
            {
                throw new InvalidOperationException("The requested offline method name conflicts with an existing offline method.");
            }

            if (realtimeRepo.Contains(request.MethodConfig.MethodName))
            {
                throw new InvalidOperationException("The requested offline method name conflicts with an existing realtime method.");
            }

            IMethodConfig methodConfig = MethodAssembler.MethodConfigDtoToDomain(request.MethodConfig);
            ImageSetup imageSetup = MethodAssembler.ImageSetupDtoToDomain(request.ImageSetup);

            // A record repository scoped to the method name provides the folder that the new
            // method is created in.
            var recordRepo = offlineRepo.CreateRecordRepository(request.MethodConfig.MethodName);
            var methodFolderPath = recordRepo.GetNewRecordFolder();

            ICalibration calibration;

            if (is3d)
            {
                // Cast throws InvalidCastException if any computed calibration is not of the type
                // expected for the dimension, for example a ComputedCalibration2D in a 3D request.
                // This happens after GetNewRecordFolder has already been called.
                var calibrations = request.ComputedCalibrations.Cast<StandardCalibration3D>().Select(c => c.Calibration).ToArray();
                // The calibration takes its name from the method config and wraps every underlying
                // calibration that was passed in.
                calibration = new Calibration3D(request.MethodConfig.CalibrationName, calibrations);
            }
            else
            {
                var calibrations = request.ComputedCalibrations.Cast<ComputedCalibration2D>().Select(c => c.Calibration).ToArray();
                calibration = new Calibration2D(request.MethodConfig.CalibrationName, calibrations);
            }

            OfflineMethod method = _methodFactory.CreateEmpty(methodFolderPath, methodConfig, imageSetup, calibration);

            recordRepo.Save(method);
            // The cache is invalidated only after Save returns; if Save throws, the cache is left
            // as it was.
            methodReferencingCacheFor2dOr3DCalibration.InvalidateCache();

            // All of the work above runs synchronously, and the cancellation token is not checked.
            return Task.CompletedTask;
        }
    }
}
