/*
 * Calibrates cameras offline from one grid image per camera. Images are loaded from files, trimmed
 * to each camera's maximum resolution when larger, and searched for the calibration grid in
 * parallel. The detected coordinate systems, paired with the camera models, are back-shifted by
 * the grid's distance to the reference plane and kept in _computedCalibrations.
 * ComputeAndGetCalibrations and GetCameraLayout read that state, so a detection call must succeed
 * before either is used. Camera infos, camera models, images and results are all matched by index.
 */
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Logger;

namespace Privenex.Application.Calibration.Services
{
    public class OfflineGridCalibrationServiceLegacy : IOfflineGridCalibrationServiceLegacy, ICalibrationService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(OfflineGridCalibrationServiceLegacy));

        /// <summary>
        /// These infos define the camera count, and every list passed in later must have this many
        /// entries.
        /// </summary>
        private readonly IReadOnlyList<CameraInfoDto> _cameraInfos;
        private readonly CalibrationSettingsDto _calibrationParameters;
        /// <summary>
        /// Null until a detection succeeds, and replaced by each later successful detection.
        /// </summary>
        private MonoCalibration[] _computedCalibrations; // should contain offset


        /// <summary>
        /// Only the two counts are compared here; the settings are stored as given.
        /// </summary>
        public OfflineGridCalibrationServiceLegacy(
                IReadOnlyList<CameraInfoDto> cameraInfoDtos, 
                IReadOnlyList<CameraModel> cameraModels, 
                CalibrationSettingsDto calibrationParameters)
        {
            if (cameraInfoDtos.Count != cameraModels.Count)
            {
                throw new ArgumentException("Camera info and camera models must have the same count.");
            }

            _calibrationParameters = calibrationParameters;
            _cameraInfos = cameraInfoDtos;

            CameraModels = cameraModels;
        }

        protected IReadOnlyList<CameraModel> CameraModels { get; }

        private int CameraCount => _cameraInfos.Count;


        /// <summary>
        /// Wraps each stored calibration in a new ComputedCalibration2D on every call, in camera
        /// order.
        /// </summary>
        public IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations()
        {
            if (_computedCalibrations == null)
            {
                throw new InvalidOperationException("DetectGridsAsync() must be called first.");
            }

            if (_computedCalibrations.Length != CameraCount)
            {
                throw new InvalidCastException("Number of detected grids differ from the number of cameras.");
            }

            return _computedCalibrations.Select(c => new ComputedCalibration2D(c)).ToArray();
        }

        public async Task<GridDetectionResultDto> DetectFileGridsAsync(decimal gridDistanceToReferencePlane, IReadOnlyList<string> gridImageFilePaths)
        {
            if (gridImageFilePaths == null) { throw new ArgumentNullException(nameof(gridImageFilePaths)); }
            if (gridImageFilePaths.Count != CameraCount)
            {
                throw new InvalidOperationException(
                    $"Expected {CameraCount} image files, got {gridImageFilePaths.Count}.");
            }

            // The list is prefilled with nulls so that the parallel loop can assign each slot by
            // index. The using disposes the loaded images only after the awaited detection below
            // has finished.
            using (var images = new DisposableList<GalriNor.Types.Grid.ImageB>(Enumerable.Repeat((GalriNor.Types.Grid.ImageB) null, CameraCount)))
            {
                Parallel.For(0, CameraCount, i =>
                    {
                        // Files load concurrently, and an exception from any load is rethrown by
                        // Parallel.For as an AggregateException.
                        images[i] = GalriNor.Common.Types.ImageBFactoryCv.FromFile(gridImageFilePaths[i]);
                    });

                for (int c = 0; c < CameraCount; c++)
                {
                    var image = images[c];
                    var imageSize = image.Size;
                    var expectedSize = _cameraInfos[c].MaxResolutionPx;
                    if (imageSize != expectedSize)
                    {
                        // When IsAtLeastAsLargeAs holds, the image is replaced by a deep copy of
                        // the expected-size region at the origin and the loaded original is
                        // disposed; any other size mismatch throws.
                        if (imageSize.IsAtLeastAsLargeAs(expectedSize))
                        {
                            images[c] = (GalriNor.Types.Grid.ImageB)image.GetSubGridAlias(new GalriNor.Types.Geometry.Rectangle2I(expectedSize)).ToDeepCopy();
                            image.Dispose();

                            Log.Warn($"Supplied calibration image '{gridImageFilePaths[c]}' for " +
                                     $"camera '{c:00}' [{expectedSize}]px " +
                                     $"has larger resolution of [{imageSize}]px. " +
                                     "This will result in using only the top left portion of the image.");
                        }
                        else
                        {
                            throw new InvalidOperationException(
                                $"Expected '{gridImageFilePaths[c]}' image size of at least [{expectedSize}]px, got [{imageSize}]px.");
                        }
                    }
                }

                return await DetectGridsAsync(gridDistanceToReferencePlane, images, CameraModels).ConfigureAwait(false);
            }
        }

        protected async Task<GridDetectionResultDto> DetectGridsAsync(decimal gridDistanceToReferencePlane, 
                        IReadOnlyList<GalriNor.Types.Grid.ImageB> cameraImages, 
                        IReadOnlyList<CameraModel> cameraModels)
        {
            if (cameraImages.Count != CameraCount)
            {
                throw new InvalidOperationException($"Expected {CameraCount} camera images, got {cameraImages.Count}.");
            }
            if (cameraModels.Count != CameraCount)
            {
                throw new InvalidOperationException($"Expected {CameraCount} camera models, got {cameraModels.Count}.");
            }

            var detectionTasks = new Task<CoordinateSystemDetectionResult>[CameraCount];

            var gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(_calibrationParameters.GridInfo);

            for (int i = 0; i < CameraCount; i++)
            {
                // Copies the loop index so each task's lambda captures its own camera index
                // instead of the shared loop variable.
                int ci = i;
                detectionTasks[ci] = Task.Run(() =>
                {
                    var result = MonoCoordinateSystemDetector.DetectFromImage(cameraModels[ci], gridInfo, cameraImages[ci]);

                    // A failed camera throws inside its task, and awaiting Task.WhenAll rethrows
                    // that exception, so no calibration is stored for this attempt.
                    if (result.DetectionResult != MarkerDetectionResult.Ok)
                    {
                        string failMessage = $"[{result.DetectionResult}] Failed to detect calibration grid in camera image '{ci:00}'.";
                        MarkerDetectionResultDto detectionResult = (MarkerDetectionResultDto)result.DetectionResult;
                        throw new ExtendedCalibrationFailedException(failMessage, new[] { detectionResult });
                    }

                    return result;
                });
            }

            var results = await Task.WhenAll(detectionTasks).ConfigureAwait(false);

            if (results.Any(res => res.DetectionResult != MarkerDetectionResult.Ok))
            {
                var failures = results
                    .Select(res => (MarkerDetectionResultDto) res.DetectionResult)
                    .Where(res => res != MarkerDetectionResultDto.Ok)
                    .Distinct()
                    .ToArray();

                throw new ExtendedCalibrationFailedException("[" + string.Join(", ", failures) + "] Failed to detect calibration grid in all camera images.", failures);
            }

            // Task.WhenAll returns results in task order, so results[i] pairs with
            // cameraModels[i].
            var calibrations = results
                    .Select((c, i) => new MonoCalibration(cameraModels[i], c.CoordinateSystem))
                    .ToArray();
            
            // This is the state read by ComputeAndGetCalibrations and GetCameraLayout.
            _computedCalibrations = CalibrationHelper.CreateBackShifted(gridDistanceToReferencePlane, calibrations);

            // Every camera's grid is reported as Valid; ProjectionErrorPx is read with .Value, so
            // each result must carry a projection error.
            return new GridDetectionResultDto(
                    results.Select((res, i) => CalibrationInfoAssembler.GridPointsToDetectedGridDto(res.GridPoints, res.ProjectionErrorPx.Value)).ToList(),
                    DetectedGridValidityType.Valid);
        }

        /// <summary>
        /// Builds a horizontal planar layout from the configured camera distance and the domain
        /// camera infos, and needs the same prior detection as ComputeAndGetCalibrations.
        /// </summary>
        protected GalriNor.Calibration.Common.CameraLayout.ICameraLayout GetCameraLayout()
        {
            if (_computedCalibrations == null)
            {
                throw new InvalidOperationException("DetectGridsAsync() must be called first.");
            }

            if (_computedCalibrations.Length != CameraCount)
            {
                throw new InvalidCastException("Number of detected grids differ from the number of cameras.");
            }

            // Only the last camera's grid x-axis orientation sets the sign of the camera spacing;
            // with a spacing of 100, a right-to-left orientation gives -100 and any other
            // orientation gives 100.
            var lastOrientation = _computedCalibrations[_computedCalibrations.Length - 1].Coordinates.GridPoints.GetXAxisOrientation();
            double cameraDistance = _calibrationParameters.CamerasDistance;
            if(lastOrientation == GalriNor.Types.Utilities.VectorOrientation.Left)
            {
                cameraDistance = -cameraDistance; 
            }

            var cameraInfos = _cameraInfos.ConvertAllToArray(CalibrationInfoAssembler.CreateDomainCameraInfo);

            return GalriNor.Calibration.Common.CameraLayout.PlanarCameraLayout.CreateHorizontal(cameraDistance, cameraInfos);
        }
    }
}
