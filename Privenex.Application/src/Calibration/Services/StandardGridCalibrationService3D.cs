/*
 * Runs 3D grid calibration for a pair of cameras. It detects grids on one image per camera in
 * parallel. From the grids gathered per camera in AllCameraGrids, it computes two single camera
 * models and then a stereo calibration with per-pair epipolar errors. Models taken from a loaded
 * 3D calibration through ReuseCameraModelFrom replace computed ones, but only when the full model
 * computer is used. Reset drops those reused models. GetBestDetectedGrids picks the image pair
 * whose first-camera grid is scored as most square-on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Performs standard 3D grid detection and calibration.
    /// </summary>
    public class StandardGridCalibrationService3D : GridCalibrationServiceBase<Calibration3D>, IGridCalibrationService3D
    {
        /// <summary>
        /// ComputeCameraModels checks this computer by reference identity to decide whether the
        /// existing models may stand in for computed ones.
        /// </summary>
        private readonly CameraModelComputer _totalModelComputer;
        private readonly string _unitName;
        private readonly string _firstCamId;
        private readonly string _secondCamId;
        private readonly string _firstCamModelName;
        private readonly string _secondCamModelName;
        private readonly bool _firstCamIsNonTrackable;
        private readonly bool _secondCamIsNonTrackable;

        /// <summary>
        /// Set by ReuseCameraModelFrom and cleared by Reset. While a field is null, the model for
        /// that camera is computed from its grids.
        /// </summary>
        private SingleCameraModel _firstExistingCameraModel;
        private SingleCameraModel _secondExistingCameraModel;

        /// <summary>
        /// Constructor
        /// </summary>
        public StandardGridCalibrationService3D(StereoCameraInfoDto stereoCameraInfo, CalibrationGridInfoDto gridInfo,
                                                IGridImagesProvider gridImagesProvider,
                                                IImageRepository<Calibration3D> calibrationRepository)
            : base(gridInfo, gridImagesProvider, calibrationRepository)
        {
            if (gridInfo == null)
            {
                throw new ArgumentNullException("gridInfo");
            }
            if (stereoCameraInfo == null)
            {
                throw new ArgumentNullException("stereoCameraInfo");
            }
            // FirstCameraInfo and SecondCameraInfo are read directly here, so both must be set.
            // Their ids later decide which slot a reused model fills.
            _firstCamId = stereoCameraInfo.FirstCameraInfo.CameraId;
            _secondCamId = stereoCameraInfo.SecondCameraInfo.CameraId;
            _firstCamModelName = stereoCameraInfo.FirstCameraInfo.ModelName;
            _secondCamModelName = stereoCameraInfo.SecondCameraInfo.ModelName;
            _firstCamIsNonTrackable = stereoCameraInfo.FirstCameraInfo.IsCameraNonTrackable;
            _secondCamIsNonTrackable = stereoCameraInfo.SecondCameraInfo.IsCameraNonTrackable;

            _unitName = gridInfo.UnitName;

            // model computer which guarantees full model
            _totalModelComputer = new CameraModelComputer { UndistortCriteria = PointUndistortTerminationCriteria.DefaultOpenCv };
        }

        public override void Reset()
        {
            // The base reset runs first. The reused models are then dropped, so the next
            // computation builds both models from grids.
            base.Reset();

            // reset existing models
            _firstExistingCameraModel = null;
            _secondExistingCameraModel = null;
        }

        /// <summary>
        /// Gets all detected grids from both cameras for which the total angle is minimum.
        /// </summary>
        public IDetectedStereoGrids GetBestDetectedGrids()
        {
            // Without at least one grid per camera there is no pair to choose, so null is
            // returned.
            if (AllCameraGrids[0].Count == 0 || AllCameraGrids[1].Count == 0)
            {
                return null;
            }

            double minAngle = Double.MaxValue;
            int minAngleIndex = -1;
            // Only the first camera's grids are scored, and the winning index is then used in both
            // cameras' lists. Position i must therefore mean the same image pair in
            // FirstPreviousValidDetectedGrids, AllCameraGrids[0] and AllCameraGrids[1].
            for (int i = 0; i < FirstPreviousValidDetectedGrids.Count; i++)
            {
                DetectedGridDto gridInfo = FirstPreviousValidDetectedGrids[i];
                // Missing angles mean an inconsistent state, so the method throws rather than
                // skipping the grid.
                if (!gridInfo.AngleXDeg.HasValue || !gridInfo.AngleYDeg.HasValue)
                {
                    throw new InvalidOperationException("Logic error - X/Y angles must be available.");
                }

                // The score adds the sizes of the two grid tilt angles to the image-space deviation
                // of both axes. An X axis at 0 degrees and a Y axis at 90 degrees add nothing, so a
                // flat, square-on grid gets the lowest sum.
                double angleSum = Math.Abs(gridInfo.AngleXDeg.Value) + Math.Abs(gridInfo.AngleYDeg.Value);
                if (gridInfo.CoordInfo == null || !gridInfo.CoordInfo.ImagePtYPx.HasValue)
                {
                    throw new InvalidOperationException("Logic error - coordinate info points must be available.");
                }
                // Example: an X tilt of 3, a Y tilt of -2, an image X axis at 5 degrees and an
                // image Y axis at 88 degrees give 3 + 2 + 5 + |88 - 90| = 12.
                Line2D lineX = new Line2D(gridInfo.CoordInfo.ImagePt0Px, gridInfo.CoordInfo.ImagePtXPx);
                angleSum += Math.Abs(MathUtilities.RadToDeg(lineX.GetVector().GetAngleRad()));
                Line2D lineY = new Line2D(gridInfo.CoordInfo.ImagePt0Px, gridInfo.CoordInfo.ImagePtYPx.Value);
                angleSum += Math.Abs(MathUtilities.RadToDeg(lineY.GetVector().GetAngleRad()) - 90d);

                // The test is strictly less-than, so on equal scores the earlier grid wins.
                if (angleSum < minAngle)
                {
                    minAngle = angleSum;
                    minAngleIndex = i;
                }
            }

            return new DetectedStereoGrids(AllCameraGrids[0][minAngleIndex], AllCameraGrids[1][minAngleIndex]);
        }

        /// <summary>
        /// Reuses the camera models in the specified 3D calibration. Useful if a calibration is loaded.
        /// </summary>
        public void ReuseCameraModelFrom(IComputedCalibration3D calibration3D)
        {
            // Only StandardCalibration3D carries the camera ids and extended models needed here,
            // and any other type is rejected.
            StandardCalibration3D stdCalibration3D = calibration3D as StandardCalibration3D;
            if (stdCalibration3D == null)
            {
                throw new ArgumentException("The input calibration does not have the requested type!", "calibration3D");
            }
            // Each model is placed by camera id. A model whose id matches neither camera of this
            // service is ignored, and swapped camera order still fills the right slot.
            TryReuseCameraModel(stdCalibration3D.Calibration.CameraId0, stdCalibration3D.Calibration.CameraModel0Ext);
            TryReuseCameraModel(stdCalibration3D.Calibration.CameraId1, stdCalibration3D.Calibration.CameraModel1Ext);
        }

        /// <summary>
        /// Models that are not a SingleCameraModel are skipped. The two ids are checked
        /// independently, so if both cameras share an id, the model fills both slots.
        /// </summary>
        private void TryReuseCameraModel(string cameraId, ICameraModelExt cameraModel)
        {
            SingleCameraModel model = cameraModel as SingleCameraModel;
            if (model == null)
            {
                return;
            }
            if (cameraId == _firstCamId)
            {
                _firstExistingCameraModel = model;
            }
            if (cameraId == _secondCamId)
            {
                _secondExistingCameraModel = model;
            }
        }

        public IComputedCalibration ComputeAndGetCalibration()
        {
            // Null when either camera has no grids yet, as in GetBestDetectedGrids.
            if (AllCameraGrids.Any(item => item.Count == 0))
            {
                return null;
            }

            // compute model
            SingleCameraModel[] cameraModels = ComputeCameraModels(_totalModelComputer, AllCameraGrids, false);
            // false was passed as modelNullOnError, so a failure is expected to throw instead. A
            // null here marks an inconsistent state.
            if (cameraModels.Any(item => item == null))
            {
                throw new InvalidOperationException("Logic error - there should have been an exception instead of returning null.");
            }
            if (cameraModels.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of camera models is invalid!", "cameraModels");
            }

            // calibrate
            StereoCalibrator stereoCalibrator = StereoCalibrator.CreateForCameras(cameraModels[0], AllCameraGrids[0], cameraModels[1], AllCameraGrids[1], _unitName);
            // Models and grid lists are passed in the same camera order, and the unit name comes
            // from the grid info given at construction.
            StereoCalibration calibration = stereoCalibrator.Compute();
            // The fundamental matrix of the result measures the epipolar error in pixels for each
            // image pair. These errors are returned as the reprojection errors.
            double[] epipolarErrors = stereoCalibrator.ComputeImagePairEpipolarErrorsPx(calibration.FMat3X3.Matrix3X3);
            return new StandardCalibration3D(calibration) { ImageReprojectionErrorsPx = epipolarErrors };
        }

        /// <summary>
        /// Tries to find grid points on the specified images.
        /// Returns null on error.
        /// </summary>
        protected override async Task<CalibrationGridPoints[]> FindGridPoints(ImageB[] detectionImages)
        {
            // Stereo detection needs exactly one image per camera, first camera first.
            if (detectionImages.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of images is invalid!", "detectionImages");
            }
            Task<CalibrationGridPoints>[] tasks = new Task<CalibrationGridPoints>[detectionImages.Length];
            for (int i = 0; i < tasks.Length; i++)
            {
                // Copies the loop index so each task reads its own image and not the last value of
                // i.
                int tempI = i;
                tasks[i] = Task.Run(() =>
                {
                    CalibrationGridPoints gridPoints;
                    // Any result other than Success yields null for that image instead of
                    // throwing, so one camera can fail while the other succeeds.
                    if (GridFinder.TryFindPoints(detectionImages[tempI], out gridPoints) != MarkerDetectionResult.Success)
                    {
                        return null;
                    }
                    return gridPoints;
                });
            }
            // Task.WhenAll keeps task order, so element 0 belongs to the first image, and either
            // entry may be null.
            return await Task.WhenAll(tasks).ConfigureAwait(false);

        }

        protected override SingleCameraModel[] ComputeCameraModels(CameraModelComputer modelComputer, IReadOnlyCollection<CalibrationGridPoints>[] cameraGrids, bool modelNullOnError)
        {
            if (cameraGrids.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of input data is invalid!", "cameraGrids");
            }
            SingleCameraModel firstCameraModel = null;
            SingleCameraModel secondCameraModel = null;
            // Both models are computed at once. Each delegate writes only its own local, and
            // Parallel.Invoke returns only after both finish, so the array below sees both
            // results.
            Parallel.Invoke(() =>
                {
                    // An existing model stands in only when the full model computer is passed.
                    // With any other computer, the model is always computed from the grids.
                    firstCameraModel = ReferenceEquals(modelComputer, _totalModelComputer) && _firstExistingCameraModel != null
                                           ? _firstExistingCameraModel
                                           : CalibrationHelper.TryComputeCameraModel(modelComputer, cameraGrids[0],
                                                                                     _firstCamId, _firstCamModelName,
                                                                                     _firstCamIsNonTrackable,
                                                                                     modelNullOnError);
                },
                () =>
                {
                    secondCameraModel = ReferenceEquals(modelComputer, _totalModelComputer) && _secondExistingCameraModel != null
                                            ? _secondExistingCameraModel
                                            : CalibrationHelper.TryComputeCameraModel(modelComputer, cameraGrids[1],
                                                                                      _secondCamId, _secondCamModelName,
                                                                                      _secondCamIsNonTrackable,
                                                                                      modelNullOnError);
                });
            // The array order matches cameraGrids: first camera, then second.
            return new[] { firstCameraModel, secondCameraModel };
        }
    }
}
