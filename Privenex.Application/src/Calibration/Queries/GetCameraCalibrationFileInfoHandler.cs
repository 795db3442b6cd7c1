/*
 * Answers file-information queries for stored 2D and 3D calibrations through one generic base.
 * Each single-file handler forwards its request to the base's protected Handle. That method reads
 * the calibration's file path and last write time and loads the calibration for its info. It then
 * asks the reference cache for method names and, on request, takes the currently available
 * cameras, and lets CalibrationInfoAssembler build the DTO. The list-all handlers instead forward
 * to GetAllCalibrationFileInfosHandlerBase along with the cancellation token. All work is
 * synchronous and is returned as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Domain.Cameras;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Passes the 2D calibration repository and the 2D reference cache to the shared base, so
    /// lookups run against 2D calibration files only.
    /// </summary>
    public class GetCameraCalibrationFileInfo2DHandler : GetCameraCalibrationFileInfoHandler<Calibration2D>,
        IQueueableRequestHandler<GetCameraCalibrationFileInfo2D, CalibrationFileInfoDto>
    {
        public GetCameraCalibrationFileInfo2DHandler(IRepository<Calibration2D> calibrationRepository,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IDomainApp domainApp) : base(calibrationRepository, methodsReferencingCalibration2dCache, domainApp)
        {
        }

        public Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationFileInfo2D request, CancellationToken cancellationToken)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            // The base Handle is marked Obsolete, so the CS0612 warning is suppressed only around
            // this call.
            return base.Handle(request);
#pragma warning restore CS0612 // Type or member is obsolete
        }
    }

    /// <summary>
    /// Serves single-file requests for 3D calibrations, wiring the shared base to the 3D
    /// calibration repository and the 3D reference cache.
    /// </summary>
    public class GetCameraCalibrationFileInfo3DHandler : GetCameraCalibrationFileInfoHandler<Calibration3D>,
        IQueueableRequestHandler<GetCameraCalibrationFileInfo3D, CalibrationFileInfoDto>
    {
        public GetCameraCalibrationFileInfo3DHandler(IRepository<Calibration3D> calibrationRepository,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache,
            IDomainApp domainApp) : base(calibrationRepository, methodsReferencingCalibration3dCache, domainApp)
        {
        }

        public Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationFileInfo3D request, CancellationToken cancellationToken)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            return base.Handle(request);
#pragma warning restore CS0612 // Type or member is obsolete
        }
    }

    /// <summary>
    /// Holds the shared logic for one calibration type T; the constructor is protected, so only
    /// derived handlers create it, and every argument is required, with null throwing
    /// ArgumentNullException.
    /// </summary>
    public class GetCameraCalibrationFileInfoHandler<T> where T : class, ICalibration
    {
        private readonly IRepository<T> _calibrationRepository;
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibrationCache;
        private readonly IDomainApp _domainApp;

        protected GetCameraCalibrationFileInfoHandler(IRepository<T> calibrationRepository,
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache,
            IDomainApp domainApp)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _methodsReferencingCalibrationCache = methodsReferencingCalibrationCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibrationCache));
            _domainApp = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
        }

        [Obsolete]
        protected Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationFileInfoBase request)
        {
            // A null request throws before any repository access.
            if (request == null) throw new ArgumentNullException(nameof(request));

            // File path, last write time and the loaded calibration all come from the same
            // CalibrationId, and the two file lookups run before the calibration is loaded.
            var fileName = _calibrationRepository.GetEntityFilePath(request.CalibrationId);
            var lastWriteTime = _calibrationRepository.GetEntityLastWriteTime(request.CalibrationId);

            var calibrationInfo = _calibrationRepository.Load(request.CalibrationId).GetCalibrationInfo();
            // QueryMethodNamesReferencingCalibration chooses between the cache's Get and TryGet
            // lookups, so the caller decides which of the two results the DTO carries.
            var methods = request.QueryMethodNamesReferencingCalibration ? _methodsReferencingCalibrationCache.GetMethodNamesReferencingCalibration(request.CalibrationId) : _methodsReferencingCalibrationCache.TryGetMethodNamesReferencingCalibration(request.CalibrationId);

            // When camera status is not requested, the assembler receives an empty camera list
            // instead of the app's available cameras.
            var cameras = request.QueryCameraStatus
                ? _domainApp.AvailableCameras
                : new List<CameraDevice>();
            var assembler = new CalibrationInfoAssembler(cameras);
            return Task.FromResult(assembler
                .CalibrationInfoToFileInfoDto(request.CalibrationId, fileName, lastWriteTime, calibrationInfo, methods));
        }
    }

    /// <summary>
    /// Forwards 2D list-all requests to the shared list base, wired to the 2D calibration
    /// repository, both 2D method repositories and the 2D reference cache.
    /// </summary>
    public class GetAllCalibrationFileInfos2DHandler : GetAllCalibrationFileInfosHandlerBase<Calibration2D>,
        IQueueableRequestHandler<GetAllCalibrationFileInfos2D, List<FileInfoDto>>
    {
        public GetAllCalibrationFileInfos2DHandler(IRepository<Calibration2D> calibrationRepository,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IMethodsReferencingCalibration2dCache methodsReferencingCalibration2dCache,
            IDomainApp domainApp)
            : base(calibrationRepository, realtimeMethod2dRepository, offlineMethod2dRepository, methodsReferencingCalibration2dCache, domainApp)
        {
        }

        public Task<List<FileInfoDto>> Handle(GetAllCalibrationFileInfos2D request, CancellationToken cancellationToken)
        {
            return base.Handle(request, cancellationToken);
        }
    }

    /// <summary>
    /// Same forwarding as the 2D variant but wired to the 3D calibration repository, both 3D method
    /// repositories and the 3D reference cache.
    /// </summary>
    public class GetAllCalibrationFileInfos3DHandler : GetAllCalibrationFileInfosHandlerBase<Calibration3D>,
        IQueueableRequestHandler<GetAllCalibrationFileInfos3D, List<FileInfoDto>>
    {
        public GetAllCalibrationFileInfos3DHandler(IRepository<Calibration3D> calibrationRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IMethodsReferencingCalibration3dCache methodsReferencingCalibration3dCache,
            IDomainApp domainApp)
            : base(calibrationRepository, realtimeMethod3dRepository, offlineMethod3dRepository, methodsReferencingCalibration3dCache, domainApp)
        {
        }

        public Task<List<FileInfoDto>> Handle(GetAllCalibrationFileInfos3D request, CancellationToken cancellationToken)
        {
            return base.Handle(request, cancellationToken);
        }
    }
}
