/*
 * Calibrates a multi-camera planar system offline from one grid image per camera, all through a
 * single SystemCalibrator built in the constructor from the camera infos and the calibration
 * settings. Grid images are loaded from files, cropped to each camera's full resolution, and
 * detected concurrently. Each camera's detection is registered with the calibrator under that
 * camera's index. The final calibration is requested from the same calibrator together with a
 * camera layout chosen from the settings: either independent cameras or a horizontal row spaced by
 * the configured distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Plane2D;
using GalriNor.Common.Types;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utils.Logger;

namespace Privenex.Application.Calibration.Services
{
    public class OfflineGridCalibrationService : CalibrationLayoutServiceBase, IOfflineGridCalibrationService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(OfflineGridCalibrationService));

        /// <summary>
        /// Domain camera infos in the same order as the incoming DTO list; CameraCount and every
        /// per-camera index (file paths, images, models) follow this order.
        /// </summary>
        private readonly IReadOnlyList<CameraInfo> _cameraInfos;
        private readonly CalibrationSettingsDto _calibrationParameters;


        public OfflineGridCalibrationService(IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationParameters)
        {
            if (cameraInfoDtos == null)
            {
                throw new ArgumentNullException(nameof(cameraInfoDtos));
            }

            _calibrationParameters = calibrationParameters ?? throw new ArgumentNullException(nameof(calibrationParameters));
            // Conversion has to come first because the calibrator on the next line is built from
            // the converted list.
            _cameraInfos = cameraInfoDtos.Select(CalibrationInfoAssembler.CreateDomainCameraInfo).ToArray();
            SystemCalibrator = CreateCalibrator(_cameraInfos, calibrationParameters);
        }


        protected SystemCalibrator SystemCalibrator { get; }

        protected int CameraCount => _cameraInfos.Count;


        /// <summary>
        /// Explicit interface implementation, so it is reachable only through ICalibrationService.
        /// The layout is rebuilt from the settings on every call, then the calibrator's system
        /// calibration is wrapped as a 2D computed calibration.
        /// </summary>
        IComputedCalibration ICalibrationService.ComputeAndGetCalibration()
        {
            var camLayout = GetCameraLayout();
            var computedCalib = SystemCalibrator.GetSystemCalibration(camLayout, false);
            return new ComputedCalibration2D(computedCalib);
        }

        public async Task<GridDetectionResultDto> DetectFileGridsAsync(decimal gridDistanceToReferencePlane, IReadOnlyList<string> gridImageFilePaths)
        {
            if (gridImageFilePaths == null)
            {
                throw new ArgumentNullException(nameof(gridImageFilePaths));
            }

            // One file per camera, in camera order; for example, three cameras and two paths
            // throws before any image is loaded.
            if (gridImageFilePaths.Count != CameraCount)
            {
                throw new InvalidOperationException($"Expected {CameraCount} image files, got {gridImageFilePaths.Count}.");
            }

            // Slots start as null so each parallel load can write to its own index; the using
            // disposes the list on every exit, including when a load, size check or detection
            // throws.
            using var imagesDisp = new DisposableList<ImageB>(Enumerable.Repeat<ImageB>(null, CameraCount));

            Parallel.For(0, CameraCount, i => { imagesDisp[i] = ImageBFactoryCv.FromFile(gridImageFilePaths[i]); });

            for (int i = 0; i < CameraCount; i++)
            {
                var image = imagesDisp[i];
                var imageResolution = image.Size;
                var camFullResolution = _cameraInfos[i].FullResolutionPx;

                // An image that matches the camera's full resolution is kept as is. A larger one
                // is cropped to the top-left region of the camera's size, so a 2048x1536 image for
                // a 1920x1080 camera keeps the 1920x1080 corner. An image that is not at least as
                // large throws.
                if (imageResolution != camFullResolution)
                {
                    if (!imageResolution.IsAtLeastAsLargeAs(camFullResolution))
                    {
                        throw new InvalidOperationException($"Expected '{gridImageFilePaths[i]}' image size of at least [{camFullResolution}]px, got [{imageResolution}]px.");
                    }

                    // The cropped region is deep-copied into the slot before the original is
                    // disposed, so the stored image no longer depends on the loaded one.
                    imagesDisp[i] = (ImageB)image.GetSubGridAlias(new Rectangle2I(camFullResolution)).ToDeepCopy();
                    image.Dispose();

                    Log.Warn($"Supplied calibration image '{gridImageFilePaths[i]}' for " +
                             $"camera '{i:00}' [{camFullResolution}]px has larger resolution of [{imageResolution}]px. " +
                             "This will result in using only the top left portion of the image.");
                }
            }

            // File-based detection always passes false for camerasIndependent, so a grid missed in
            // any single image fails the whole call.
            return await DetectGridsAsync(gridDistanceToReferencePlane, false, imagesDisp).ConfigureAwait(false);
        }


        /// <summary>
        /// Runs detection for every camera concurrently and registers each result with the
        /// calibrator under its camera index. When cameraModels is given, it must also have one
        /// entry per camera, and entry i goes with image i.
        /// </summary>
        protected async Task<GridDetectionResultDto> DetectGridsAsync(decimal gridDistanceToReferencePlane, bool camerasIndependent, IReadOnlyList<ImageB> cameraImages, IReadOnlyList<ICameraModelExt> cameraModels = null)
        {
            if (cameraImages.Count != CameraCount)
            {
                throw new InvalidOperationException($"Expected {CameraCount} camera images, got {cameraImages.Count}.");
            }
            if (cameraModels != null && cameraModels.Count != CameraCount)
            {
                throw new InvalidOperationException($"Expected {CameraCount} camera models, got {cameraModels.Count}.");
            }

            var taskArray = new Task<SystemCalibrationResult>[CameraCount];
            for (int i = 0; i < CameraCount; i++)
            {
                // Copies the loop index because the lambda would otherwise capture the single
                // shared for-loop variable, which may already have advanced by the time the task
                // runs.
                var ci = i;
                taskArray[ci] = Task.Run(() =>
                {
                    var res = SystemCalibrator.AddOrReplaceCalibration(ci, gridDistanceToReferencePlane, cameraImages[ci], cameraModels?[ci]);

                    // Only throw exception if the result of the query is invalid. It is valid if grid are not detected and the system cameras are considered independent.
                    if (res.DetectionResult != MarkerDetectionResult.Valid && !camerasIndependent)
                    {
                        // The camera index is formatted as two digits, so camera 3 appears as
                        // '03'. The detail list holds only this camera's result.
                        var errMsg = $"[{res.DetectionResult}] Failed to detect calibration grid in camera image '{ci:00}'.";
                        throw new ExtendedCalibrationFailedException(errMsg, new MarkerDetectionResultDto[] { (MarkerDetectionResultDto)res.DetectionResult });
                    }

                    return res;
                });
            }

            var taskResults = await Task.WhenAll(taskArray).ConfigureAwait(false);

            // With dependent cameras, a failing camera already faulted its task and awaiting
            // WhenAll rethrows that failure, so this check only matters for independent cameras.
            // Results are deduplicated, so two cameras with the same failure produce a single
            // bracketed entry.
            if (taskResults.All(res => res.DetectionResult != MarkerDetectionResult.Valid))
            {
                var distinctResults = taskResults.Select(res => res.DetectionResult).Distinct().ToArray();
                string errMsg = "[" + string.Join<MarkerDetectionResult>(", ", distinctResults) + "] " +
                                 "Failed to detect calibration grid in all camera images.";
                var detailedInfo = distinctResults.Select<MarkerDetectionResult, MarkerDetectionResultDto>(result => (MarkerDetectionResultDto)result);
                throw new ExtendedCalibrationFailedException(errMsg, detailedInfo);
            }

            // A camera without grid points or a model yields a null entry instead of being
            // dropped, so list positions still match camera indices; the result is marked Valid
            // even when some entries are null.
            var detectedGridTaskResults = taskResults
                .Select(res =>
                {
                    if (res.GridPoints == null || res.CameraModel == null)
                    {
                        return null;
                    }

                    return CalibrationInfoAssembler.CreateDetectedGridDto(res.GridPoints, res.CameraModel);
                })
                .ToList();

            return new GridDetectionResultDto(detectedGridTaskResults, DetectedGridValidityType.Valid);
        }


        /// <summary>
        /// Independent cameras get a layout built from the camera infos and grid info; otherwise
        /// the cameras are placed in a horizontal row using the configured spacing.
        /// </summary>
        protected ICameraLayout GetCameraLayout()
        {
            if (_calibrationParameters.CamerasIndependent)
            {
                return CreateIndependentCameraLayout(_cameraInfos, _calibrationParameters.GridInfo);
            }

            double distance = _calibrationParameters.CamerasDistance;
            // For a grid X axis pointing right to left the camera spacing sign is flipped, so a
            // distance of 50 becomes -50 along the layout.
            if (SystemCalibrator.GridXAxisOrientation == GridXAxisOrientation.RightToLeft)
            {
                distance = -distance;
            }
            return PlanarCameraLayout.CreateHorizontal(distance, _cameraInfos);
        }

        private static SystemCalibrator CreateCalibrator(IReadOnlyList<CameraInfo> camInfos, CalibrationSettingsDto pars)
        {
            // The undistortion stopping rule comes from the settings' maximum allowed error in
            // pixels.
            var maxErr = PointUndistortTerminationCriteria.CreateForMaxDistancePx(pars.MaxUndistortionErrorPx);

            var domCalibInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(pars.GridInfo);

            // Independence is fixed when the calibrator is constructed, so the calibrator and
            // GetCameraLayout read the same CamerasIndependent setting.
            var res = new SystemCalibrator(camInfos, domCalibInfo, pars.CamerasIndependent)
            {
                UndistortCriteria = maxErr
            };

            return res;
        }
    }
}
