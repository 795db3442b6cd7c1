/*
 * Gathers what is known about one stored calibration and turns it into a CalibrationFileInfoDto;
 * the 2D and 3D handlers derive from this class and forward their requests to the protected
 * Handle. Handle asks the calibration repository for the file path, the creation time and the
 * loaded calibration. It checks the realtime and offline method repositories to tell whether the
 * calibration is used only offline, and takes the names of referencing methods from a cache. When
 * the request asks for it, the available cameras are added as well. CalibrationInfoAssembler
 * combines all of this into the DTO, which is returned in an already-completed task.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Represents the GetCameraCalibrationInfoHandler class.
    /// </summary>
    public class GetCameraCalibrationInfoHandler<T> where T : class, ICalibration
    {
        #region Fields
        /// <summary>
        /// Typed by T, so the 2D and 3D handlers each load only their own kind of calibration.
        /// </summary>
        private readonly IRepository<T> _calibrationRepository;
        /// <summary>
        /// Held through the shared interface; the derived constructors supply the 2D- or
        /// 3D-specific repository.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethodRepository;
        private readonly IOfflineMethodRepository _offlineMethodRepository;
        /// <summary>
        /// Source of the names of methods that use a calibration; the request decides which lookup
        /// is used.
        /// </summary>
        private readonly IMethodsReferencingCalibrationCache _methodsReferencingCalibrationCache;
        /// <summary>
        /// Read only for its available cameras, and only when the request asks for camera status.
        /// </summary>
        private readonly IDomainApp _domainApp;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GetCameraCalibrationInfoHandler{T}"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="T"/> repository.</param>
        /// <param name="realtimeMethodRepository">The <see cref="IRealtimeMethodRepository"/> instance.</param>
        /// <param name="offlineMethodRepository">The <see cref="IOfflineMethodRepository"/> instance.</param>
        /// <param name="methodsReferencingCalibrationCache">The <see cref="IMethodsReferencingCalibrationCache"/> instance.</param>
        /// <param name="domainApp">The application instance.</param>
        protected GetCameraCalibrationInfoHandler(
            IRepository<T> calibrationRepository,
            IRealtimeMethodRepository realtimeMethodRepository,
            IOfflineMethodRepository offlineMethodRepository,
            IMethodsReferencingCalibrationCache methodsReferencingCalibrationCache,
            IDomainApp domainApp)
        {
            // The constructor is protected, so only derived handlers can create this class; a null
            // dependency fails at that point.
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _realtimeMethodRepository = realtimeMethodRepository ?? throw new ArgumentNullException(nameof(realtimeMethodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
            _methodsReferencingCalibrationCache = methodsReferencingCalibrationCache ?? throw new ArgumentNullException(nameof(methodsReferencingCalibrationCache));
            _domainApp = domainApp ?? throw new ArgumentNullException(nameof(domainApp));
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="GetCameraCalibrationInfoBase"/> request.
        /// </summary>
        /// <param name="request">The <see cref="GetCameraCalibrationInfoBase"/> request.</param>
        /// <returns>The information about the camera calibration.</returns>
        protected Task<CalibrationFileInfoDto> Handle(GetCameraCalibrationInfoBase request)
        {
            // Checked before any repository call, so a null request fails with a clear argument
            // error.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The path and creation time are read by id before the calibration is loaded; all four
            // values describe the same id.
            var calibrationFilePath = _calibrationRepository.GetEntityFilePath(request.CalibrationId);
            var calibrationCreationTime = _calibrationRepository.GetEntityCreationTime(request.CalibrationId);
            var calibration = _calibrationRepository.Load(request.CalibrationId);
            var calibrationInfo = calibration.GetCalibrationInfo();

            // True only when no realtime method holds the id and an offline method does. An id in
            // both gives false, an id only in offline gives true, and an id in neither gives
            // false.
            bool isCalibrationFromOffline
                = !_realtimeMethodRepository.Contains(request.CalibrationId)
                && _offlineMethodRepository.Contains(request.CalibrationId);

            // QueryMethodNamesReferencingCalibration selects the Get lookup; otherwise the Try
            // lookup is used, and what it yields for an id not yet in the cache is up to the
            // cache.
            IReadOnlyList<string> methodsReferencingCalibration = 
                request.QueryMethodNamesReferencingCalibration 
                ? _methodsReferencingCalibrationCache.GetMethodNamesReferencingCalibration(request.CalibrationId)
                : _methodsReferencingCalibrationCache.TryGetMethodNamesReferencingCalibration(request.CalibrationId);

            // Without a camera-status request an empty list is passed, so the assembler receives
            // no available cameras.
            var cameras = request.QueryCameraStatus ? _domainApp.AvailableCameras : new List<Domain.Cameras.CameraDevice>();
            var assembler = new CalibrationInfoAssembler(cameras);

            var dto = assembler.CalibrationInfoToFileInfoDto(
                request.CalibrationId,
                calibrationFilePath,
                calibrationCreationTime,
                calibrationInfo,
                methodsReferencingCalibration);
            
            // Everything is built synchronously, so exceptions from the repositories or the
            // assembler escape Handle directly rather than through the task.
            return Task.FromResult(dto);
        }
        #endregion
    }
}
