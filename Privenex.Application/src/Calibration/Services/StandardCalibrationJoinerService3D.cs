/*
 * Gives a set of already computed stereo calibrations a world coordinate system each and then
 * joins them on one camera layout. A coordinate system comes either from a default right-handed
 * system (SetDefaultCoordinateSystems) or from grids found in the latest camera images
 * (DetectCameraGridsAsync). Both paths cache one transform and one average pixel size per
 * calibration. ApplyIndependentCoordinateSystems or ApplyJoinedCoordinateSystems then writes the
 * cache into the calibrations and configures them on a layout. One of the two setup paths must run
 * before applying, and the joined layout accepts only detected systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Common;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using Rectangle = GalriNor.Types.Geometry.Rectangle2I;
using GalriNor.Calibration.Common.CameraLayout;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Services {

    public class StandardCalibrationJoinerService3D : CalibrationLayoutServiceBase, IStandardCalibrationJoinerService3D {
        /// <summary>
        /// Index i of this list is the pair index used by every cached array and by the camera
        /// accessor. The calibrations it holds are changed in place by the setup and apply methods.
        /// </summary>
        private readonly IReadOnlyList<StandardCalibration3D> _computedCalibrations;
        private readonly ICameraGroupManager _cameraManager;
        private readonly IImageRepository<Calibration3D> _calibrationRepository;
        private readonly IStereoCameraAccessor _stereoCameraAccessor;

        private CalibrationGridInfoDto _gridInfo;
        private CircleGridPointFinder _gridFinder;
        /// <summary>
        /// Holds one entry per calibration and is replaced as a whole by each setup path.
        /// </summary>
        private RigidTransform3D[] _lastCoordinateSystems;
        private double[] _lastAvgPixelSizes;
        /// <summary>
        /// Null means no setup has run, false means default systems were set, and true means
        /// systems were detected; the value ends up in HasExplicitCoordinateSystem.
        /// </summary>
        private bool? _isCoordinateSystemDetected;

        public StandardCalibrationJoinerService3D(IReadOnlyList<StandardCalibration3D> computedCalibrations,
                                                  CalibrationGridInfoDto gridInfo,
                                                  ICameraGroupManager cameraManager,
                                                  IImageRepository<Calibration3D> calibrationRepository,
                                                  IStereoCameraAccessorFactory stereoCameraAccessorFactory) {
            _computedCalibrations = computedCalibrations;
            // Pairs are built in calibration order, so pair i of the accessor is calibration i.
            _stereoCameraAccessor = stereoCameraAccessorFactory.Create(computedCalibrations.Select(c => new StereoCameraPair(c.Calibration.CameraId0, c.Calibration.CameraId1)).ToArray());
            _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            // Builds the grid finder, which must exist before any detection runs.
            UpdateCalibrationGridInfo(gridInfo);
        }

        /// <summary>
        /// Rebuilds the grid finder for the new grid. A later apply also takes its UnitDistance
        /// from this value.
        /// </summary>
        public void UpdateCalibrationGridInfo(CalibrationGridInfoDto gridInfo) {
            _gridInfo = gridInfo;
            CalibrationGridInfo domainCalInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfo);
            _gridFinder = new CircleGridPointFinder(domainCalInfo);
        }

        public CoordinateGridPointsDto[] SetDefaultCoordinateSystems(IReadOnlyList<IDetectedStereoGrids> detectedGrids){
            if(detectedGrids == null) throw new ArgumentNullException(nameof(detectedGrids));
            // Exactly one pair of detected grids is required per calibration.
            if(detectedGrids.Count != _computedCalibrations.Count) throw new ArgumentException("The amount of provided grids does not match the expected count.", nameof(detectedGrids));

            // Holds two entries per calibration: index 2i for the first camera and 2i+1 for the
            // second.
            CoordinateGridPointsDto[] result = new CoordinateGridPointsDto[_computedCalibrations.Count * 2];
            _lastCoordinateSystems = new RigidTransform3D[_computedCalibrations.Count];
            _lastAvgPixelSizes = new double[_computedCalibrations.Count];
            // Set before the loop, so a failure part-way leaves partly filled caches marked as
            // default.
            _isCoordinateSystemDetected = false;

            for(int i = 0; i < _computedCalibrations.Count; i++) {
                // Each entry must be a DetectedStereoGrids instance, or the cast throws.
                DetectedStereoGrids detectedGrid = (DetectedStereoGrids)detectedGrids[i];

                // The pixel size comes only from grid points found in both cameras of the pair.
                double avgPixelSize = CoordinateSystemDetector3D.ComputeAveragePixelSize(CoordinateSystemDetector3D.ExtractCommonPoints(detectedGrid.FirstCameraGrid, detectedGrid.SecondCameraGrid, out List<Point2D> firstPts, out List<Point2D> secondPts), firstPts, secondPts);

                StereoCalibration stereoCalib = _computedCalibrations[i].Calibration;
                RigidTransform3D coordinateSystem = stereoCalib.TryCreateDefaultRightHandedCoordinateSystem();
                // The system is assigned before the mapper is created, so projections below use
                // it.
                stereoCalib.CoordinateSystem = coordinateSystem.ToRigidPose();
                IStereoPointMapperExt mapper = stereoCalib.CreateMapperFull();
                int camIdx = _stereoCameraAccessor.GetCameraIndex(i, true);
                // The area of interest of the pair's first camera sizes the axis markers.
                Rectangle aoi = _stereoCameraAccessor.GetImageAoI(camIdx);
                
                // Each axis marker lies a quarter of the image extent from the origin, scaled to
                // world units. For example, width 2000 and pixel size 0.05 give 2000*0.25*0.05 =
                // 25 along X.
                double step = aoi.Width * 0.25 * avgPixelSize;
                double stepY = aoi.Height * 0.25 * avgPixelSize;
                Point3D origin = stereoCalib.CoordinateSystemOrigin;
                Point3D delX = origin + new Point3D(step, 0, 0);
                Point3D delY = origin + new Point3D(0, stepY, 0);

                // An entry can be null when the origin or X point cannot be projected into that
                // camera.
                result[i*2 + 0] = MapWorldPtsToImageCoordinateSystemInfo(mapper, origin, delX, delY, true);
                result[i*2 + 1] = MapWorldPtsToImageCoordinateSystemInfo(mapper, origin, delX, delY, false);

                _lastCoordinateSystems[i] = coordinateSystem;
                _lastAvgPixelSizes[i] = avgPixelSize;
            }

            return result;
        }

        public async Task<GridDetectionResultDto> DetectCameraGridsAsync(double gridOffset) {
            // The images are disposed only after detection and coordinate system detection have
            // finished.
            using(DisposableList<CameraImageB> cameraImages = _cameraManager.GetLastImages()) {
                if(cameraImages == null) throw new InvalidOperationException("No image from camera has come yet.");
                ImageB[] detectionImages = cameraImages.Select(img => img.Image).ToArray();
                // Images are saved before detection, so they are kept even when detection fails.
                SaveCalibrationImages(_calibrationRepository, detectionImages);
                Task<CalibrationGridPoints>[] tasks = new Task<CalibrationGridPoints>[detectionImages.Length];
                for(int i = 0; i < tasks.Length; i++) {
                    // Copies the loop index so each task captures its own value.
                    int ci = i;
                    tasks[i] = Task.Run(() => {
                        MarkerDetectionResult detectionResult = _gridFinder.TryFindPoints(detectionImages[ci], out CalibrationGridPoints detectedGrid);
                        // Any failed detection fails the whole call, because awaiting Task.WhenAll
                        // rethrows the exception and no result is used.
                        if(detectionResult != MarkerDetectionResult.Success) {
                            string warning = $"[{detectionResult}] Failed to detect calibration grid in camera image '{ci:00}'.";
                            throw new ExtendedCalibrationFailedException(warning, new [] { (MarkerDetectionResultDto)detectionResult });
                        }
                        return detectedGrid;
                    });
                }

                // allGrids follows camera image order. The loop below reorders it into pair order,
                // first camera at 2i and second at 2i+1.
                CalibrationGridPoints[] allGrids = await Task.WhenAll(tasks).ConfigureAwait(false);
                CalibrationGridPoints[] interleavedDetectedGrids = new CalibrationGridPoints[_computedCalibrations.Count*2];
                for(int i = 0; i < _computedCalibrations.Count; i++) {
                    StereoCalibration stereoCalib = _computedCalibrations[i].Calibration;
                    interleavedDetectedGrids[2*i + 0] = allGrids[_stereoCameraAccessor.GetCameraIndex(stereoCalib.CameraId0)];
                    interleavedDetectedGrids[2*i + 1] = allGrids[_stereoCameraAccessor.GetCameraIndex(stereoCalib.CameraId1)];
                }
                return await DetectCoordinateSystemsAsync(interleavedDetectedGrids, gridOffset);
            }
        }

        private async Task<GridDetectionResultDto> DetectCoordinateSystemsAsync(IReadOnlyList<CalibrationGridPoints> interleavedDetectedGrids, double gridOffset) {
            // Runs one coordinate system detection per calibration in parallel.
            Task<(RigidTransform3D transform, double gridUnitDist, double avgPixelSize)>[] detectTasks = new Task<(RigidTransform3D, double, double)>[_computedCalibrations.Count];
            for(int i = 0; i < detectTasks.Length; i++) {
                int ci = i;
                detectTasks[i] = Task.Run(()=> {
                    StereoCalibration stereoCalib = _computedCalibrations[ci].Calibration;
                    CalibrationGridPoints grid0 = interleavedDetectedGrids[ci*2 + 0];
                    CalibrationGridPoints grid1 = interleavedDetectedGrids[ci*2 + 1];
                    // Besides the transform, detection yields the grid unit distance and average
                    // pixel size for this pair.
                    RigidTransform3D coordinateSystem = CoordinateSystemDetector3D.DetectMt(stereoCalib, grid0, grid1, out double gridUnitDist, out double avgPx, out Point3D[] pts);
                    
                    RigidTransform3D offsetTransform = RigidTransform3D.Translation(0, 0, gridOffset);
                    // Combines the detected system with a translation of gridOffset along Z,
                    // shifting the system relative to the grid plane.
                    RigidTransform3D resultingTransform = offsetTransform * coordinateSystem;

                    return (
                        resultingTransform,
                        gridUnitDist,
                        avgPx
                    );
                });
            }

            (RigidTransform3D, double, double)[] coordinateSystems = await Task.WhenAll(detectTasks).ConfigureAwait(false);
            // The caches are replaced only after every task has succeeded. If any task fails, the
            // previous values and flag stay.
            _lastCoordinateSystems = coordinateSystems.Select(item => item.Item1).ToArray();
            _lastAvgPixelSizes = coordinateSystems.Select(item => item.Item3).ToArray();
            _isCoordinateSystemDetected = true;

            DetectedGridDto[] detectedGrids = new DetectedGridDto[_computedCalibrations.Count*2];
            for(int i = 0; i < _computedCalibrations.Count; i++) {
                double gridUnitDist = coordinateSystems[i].Item2;

                CalibrationGridPoints grid0 = interleavedDetectedGrids[i*2 + 0];
                // Both grids of a pair are converted with that pair's detected grid unit distance.
                detectedGrids[i*2 + 0] = CalibrationInfoAssembler.GridPointsToDetectedGridDto(grid0, gridUnitDist);
                CalibrationGridPoints grid1 = interleavedDetectedGrids[i*2 + 1];
                detectedGrids[i*2 + 1] = CalibrationInfoAssembler.GridPointsToDetectedGridDto(grid1, gridUnitDist);
            }

            // The result is always reported as valid once detection succeeds.
            DetectedGridValidityType validityType = DetectedGridValidityType.Valid;
            return new GridDetectionResultDto(detectedGrids, validityType);
        }

        public void ApplyIndependentCoordinateSystems(IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos) {
            // Only the first camera of each stereo pair describes the pair in the layout. Pairs
            // are placed on the diagonal offsets of the base class.
            ICameraLayout layout = CreateIndependentCameraLayout(
                stereoCameraInfos.Select(item => CalibrationInfoAssembler.CreateDomainCameraInfo(item.FirstCameraInfo)).ToArray(), 
                _gridInfo
            );
            ApplyCoordinateSystems(layout);
        }

        public void ApplyJoinedCoordinateSystems(IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos, double gridOriginsDistance) {
            // Requires detected systems; defaults set by SetDefaultCoordinateSystems are rejected
            // here.
            if(_isCoordinateSystemDetected != true) throw new InvalidOperationException("Coordinate systems have not been detected.");
            CameraInfo[] camInfos = stereoCameraInfos.Select(item => CalibrationInfoAssembler.CreateDomainCameraInfo(item.FirstCameraInfo)).ToArray();
            // Places the pairs in a horizontal row separated by gridOriginsDistance.
            PlanarCameraLayout layout = PlanarCameraLayout.CreateHorizontal(gridOriginsDistance, camInfos);
            ApplyCoordinateSystems(layout);
        }

        private void ApplyCoordinateSystems(ICameraLayout layout) {
            // Either setup path fills both caches and the flag, so these checks fail only when
            // neither path has run.
            if(_lastCoordinateSystems == null || _lastCoordinateSystems.Length == 0) throw new InvalidOperationException("There are no coordinate systems assigned yet.");
            if(_lastAvgPixelSizes == null || _lastAvgPixelSizes.Length == 0) throw new InvalidOperationException("There are no average pixel sizes computed yet.");
            if(_isCoordinateSystemDetected == null) throw new InvalidOperationException("Coordinate systems have not been detected nor used default.");
            StereoCalibration[] stereoCalibrations = new StereoCalibration[_computedCalibrations.Count];
            for(int i = 0; i < _lastCoordinateSystems.Length; i++) {
                StereoCalibration stereoCalib = _computedCalibrations[i].Calibration;
                stereoCalib.CoordinateSystem = _lastCoordinateSystems[i].ToRigidPose();
                stereoCalib.AvgPixelSize = _lastAvgPixelSizes[i];
                // The grid unit distance comes from the current grid info, not from the distance
                // found during detection.
                stereoCalib.GridUnitDistance = _gridInfo.UnitDistance;
                // Marks whether the system was detected (true) or is the default one (false).
                stereoCalib.HasExplicitCoordinateSystem = _isCoordinateSystemDetected.Value;
                stereoCalibrations[i] = stereoCalib;
            }

            // Configures all calibrations together on the given layout after their fields are set.
            JoinedStereoConfigurator.ConfigureCalibrations(layout, stereoCalibrations);
        }

        private static void SaveCalibrationImages(IImageRepository<Calibration3D> calibrationRepository, IReadOnlyList<ImageB> images) {
            if(calibrationRepository == null) throw new ArgumentNullException(nameof(calibrationRepository));
            if(images == null) throw new ArgumentNullException(nameof(images));

            // Images are saved in parallel under names built from their index, e.g.
            // _grid-cs-0.bmp. A failed save surfaces through the exception that Parallel.For
            // throws.
            Parallel.For(0, images.Count, i => {
                calibrationRepository.SaveImage(images[i], $"_grid-cs-{i:0}.bmp");
            });
        }

        private static CoordinateGridPointsDto MapWorldPtsToImageCoordinateSystemInfo(IStereoPointMapperExt mapper, Point3D worldPt0, Point3D worldPtX, Point3D worldPtY, bool leftNotRight) {
            Point2D? resultImgPt0 = mapper.ProjectWorldPointToCamera(worldPt0, leftNotRight);
            Point2D? resultImgPtX = mapper.ProjectWorldPointToCamera(worldPtX, leftNotRight);
            Point2D? resultImgPtY = mapper.ProjectWorldPointToCamera(worldPtY, leftNotRight);
            // Only the origin and X point are required; the Y point stays null when it cannot be
            // projected.
            if(resultImgPt0 == null || resultImgPtX == null) return null;
            return new CoordinateGridPointsDto {
                ImagePt0Px = resultImgPt0.Value,
                ImagePtXPx = resultImgPtX.Value,
                ImagePtYPx = resultImgPtY
            };
        }
    }

}
