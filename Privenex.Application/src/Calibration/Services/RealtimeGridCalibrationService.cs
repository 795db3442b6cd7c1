/*
 * Runs 2D grid calibration on the latest frames of the cameras that are open. Construction checks,
 * position by position, that the requested cameras match the open ones by id, open state and
 * maximum resolution. Optional camera models, when given, must number one per open camera. Grid
 * detection takes the latest images, saves them as numbered '_grid' bitmaps, and passes them with
 * the camera models to the inherited detection. The calibration is then computed from the
 * inherited system calibrator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.GridDetection;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Grid calibration service working on the current images of the open cameras.
    /// </summary>
    public class RealtimeGridCalibrationService : OfflineGridCalibrationService, IRealtimeGridCalibrationService
    {
        /// <summary>
        /// Supplies the open cameras and their latest images.
        /// </summary>
        private readonly ICameraGroupManager _cameraManager;
        private readonly IImageRepository<Calibration2D> _calibrationRepository;
        /// <summary>
        /// May be null. When set, it holds one model per open camera, and the null test also
        /// decides the flag passed to GetSystemCalibration.
        /// </summary>
        private readonly IReadOnlyList<ICameraModelExt> _cameraModels;

        public RealtimeGridCalibrationService(IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationParameters, ICameraGroupManager cameraManager, IImageRepository<Calibration2D> calibrationRepository, IReadOnlyList<ICameraModelExt> cameraModels) : base(cameraInfoDtos, calibrationParameters)
        {
            if (cameraManager == null)
            {
                throw new ArgumentNullException("cameraManager");
            }
            if (calibrationRepository == null)
            {
                throw new ArgumentNullException("calibrationRepository");
            }

            _cameraManager = cameraManager;
            _calibrationRepository = calibrationRepository;
            _cameraModels = cameraModels;

            // Runs after the base constructor, so a mismatch between requested and open cameras
            // throws before the service can be used.
            CheckCameraInfos(cameraManager, cameraInfoDtos);
            if (cameraModels != null && cameraModels.Count != cameraManager.CameraCount)
            {
                throw new ArgumentException(string.Format("Expected {0} camera models, got {1}", cameraManager.CameraCount, cameraModels.Count));
            }
        }

        /// <summary>
        /// Checks whether the camera information is correct and throws an exception if not.
        /// </summary>
        internal static void CheckCameraInfos(ICameraGroupManager cameraManager, IReadOnlyList<CameraInfoDto> cameraInfoDtos)
        {
            // Matching is by position, so cameraInfoDtos must list the cameras in the same order
            // as cameraManager.Cameras.
            if (cameraManager.CameraCount != cameraInfoDtos.Count)
            {
                throw new InvalidOperationException("Same number of cameras must be open.");
            }
            for (int i = 0; i < cameraInfoDtos.Count; i++)
            {
                CameraDevice camera = cameraManager.Cameras[i];
                CameraInfoDto camInfo = cameraInfoDtos[i];
                // The id check comes before the open check, so a wrong camera is reported as an id
                // mismatch even when it is closed.
                if (camera.Id != camInfo.CameraId)
                {
                    throw new InvalidOperationException("Camera Ids do not match: Open camera '" + camera.Id + "', requested camera '" + camInfo.CameraId + "'");
                }
                if (camera.Info == null)
                {
                    throw new InvalidOperationException("Camera " + camera.Id +" is not open.");
                }
                // Both values are compared with the != operator of their type. For example, a
                // camera opened at a different maximum resolution than the one requested throws
                // here.
                if (camera.Info.MaxResolution != camInfo.MaxResolutionPx)
                {
                    throw new InvalidOperationException(string.Format("Camera max resolutions do not match: Open camera {0}px, expected {1}px.", camera.Info.MaxResolution, camInfo.MaxResolutionPx));
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation, so this is reachable only through
        /// ICalibrationService.
        /// </summary>
        IComputedCalibration ICalibrationService.ComputeAndGetCalibration()
        {
            var calibrator = GetCameraLayout();
            // The boolean passed is true exactly when no camera models were supplied.
            return new ComputedCalibration2D(SystemCalibrator.GetSystemCalibration(calibrator, _cameraModels == null));
        }

        public async Task<GridDetectionResultDto> DetectCameraGridsAsync(decimal gridDistanceToReferencePlane,
                                                                         bool camerasIndependent)
        {
            // The await sits inside the using block, so the image set is disposed only after grid
            // detection has finished with its images.
            using (var cameraImages = _cameraManager.GetLastImages())
            {
                if (cameraImages == null)
                {
                    throw new InvalidOperationException("No image from camera has come yet.");
                }

                var images = cameraImages.Select(img => img.Image).ToList();
                // The images are saved before detection, so they are stored even if detection then
                // fails.
                SaveCalibrationImages(_calibrationRepository, images);

                return await DetectGridsAsync(gridDistanceToReferencePlane, camerasIndependent, images, _cameraModels)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes one bitmap per camera, named by index: camera 3 becomes '_grid-03.bmp'.
        /// </summary>
        private static void SaveCalibrationImages(IImageRepository<Calibration2D> calibrationRepository,
                                                  IReadOnlyList<ImageB> images)
        {
            if (calibrationRepository == null)
            {                
                throw new ArgumentNullException("calibrationRepository");
            }
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }

            // The old '_grid' images are cleared first, then the new set is written.
            calibrationRepository.ClearImages("_grid");
            // Each iteration writes a distinct file name, so the saves can run in parallel.
            Parallel.For(0, images.Count, i =>
            {
                calibrationRepository.SaveImage(images[i],
                                                String.Format("{0}-{1:00}.bmp", "_grid", i));
            });
        }

        /// <summary>
        /// Asks every camera index to drop its grid at the given distance. TryRemoveCalibration is
        /// called even for cameras that may hold no grid there.
        /// </summary>
        public void DeleteDetectedGrid(decimal gridDistanceToReferencePlane)
        {
            for (int i = 0; i < CameraCount; i++)
            {
                SystemCalibrator.TryRemoveCalibration(i, gridDistanceToReferencePlane);
            }
        }
    }
}
