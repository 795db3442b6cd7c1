/*
 * Builds a stereo calibration for a pair of cameras from grid-pattern images. FindGridPoints
 * detects the grid in both images of a pair concurrently and returns the results in camera order.
 * ComputeAndGetCalibrations takes the grids collected per camera by the base class, computes one
 * camera model for each camera, and runs the stereo calibrator on them. It then attaches one
 * epipolar error per stereo grid to the single result it returns. Index 0 always means the first
 * camera and index 1 the second, throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Repositories;
using CameraLibrary.Common.ImageSource;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Specific calibration service for stereo cameras based on grid pattern detection.
    /// </summary>
    public class StandardGridCalibrationService3DLegacy :
        GridCalibrationServiceBaseLegacy<Domain.Calibrations.Calibration3D>,
        Requests.Calibration.Services.IGridCalibrationService3DLegacy
    {
        /// <summary>
        /// Used for model finalization
        /// </summary>
        private readonly CameraModelComputer _totalModelComputer;

        /// <summary>
        /// Input from user
        /// </summary>
        private readonly string _unitName;
        
        /// <summary>
        /// Input from user
        /// </summary>
        private readonly CameraInfo _firstCameraInfo;
        
        /// <summary>
        /// Input from user
        /// </summary>
        private readonly CameraInfo _secondCameraInfo;

        /// <summary>
        /// The existing model of the first camera.
        /// </summary>
        private CameraModel _firstExistingCameraModel;
        
        /// <summary>
        /// The existing model of the second camera.
        /// </summary>
        private CameraModel _secondExistingCameraModel;
        
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public StandardGridCalibrationService3DLegacy(StereoCameraInfoDto stereoCameraInfo, CalibrationGridInfoDto gridInfo,
            IGridImagesProvider gridImagesProvider, IImageRepository<Domain.Calibrations.Calibration3D> calibrationRepository) :
            base(gridInfo, gridImagesProvider, calibrationRepository)
        {
            // Only the camera id and model name are copied from the request.
            _firstCameraInfo = new CameraInfo(stereoCameraInfo.FirstCameraInfo.CameraId, stereoCameraInfo.FirstCameraInfo.ModelName);
            _secondCameraInfo = new CameraInfo(stereoCameraInfo.SecondCameraInfo.CameraId, stereoCameraInfo.SecondCameraInfo.ModelName);
            _unitName = gridInfo.UnitName;
            // This instance's identity matters: ComputeCameraModels uses ReferenceEquals against
            // it to decide whether an existing camera model may be used instead of computing a new
            // one.
            _totalModelComputer = new CameraModelComputer()
            {
                UndistortCriteria = UndistortionCriteria.DefaultOpenCv
            };
        }

        /// <inheritdoc />
        public override void Reset()
        {
            // The base state is reset first, and then any existing camera models are dropped so
            // that the next computation is based on the grids.
            base.Reset();
            _firstExistingCameraModel = null;
            _secondExistingCameraModel = null;
        }

        /// <summary>
        /// Runs calibration computation and returns a result for every included camera.
        /// </summary>
        public IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations()
        {
            // Returns null, rather than throwing, while any camera still has no grids, so callers
            // must handle a null result.
            if (AllCameraGrids.Any(item => item.Count == 0))
            {
                return null;
            }
            
            // Always create the full model
            var cameraModels = ComputeCameraModels(_totalModelComputer, AllCameraGrids, modelNullOnError: false);
            if (cameraModels.Any(item => item == null))
            {
                throw new InvalidOperationException("Logic error - there should have been an exception instead of returning null.");
            }
            
            // A stereo calibration needs exactly one model per camera of the pair.
            if (cameraModels.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of camera models is invalid!", nameof(cameraModels));
            }
            
            // The order of the arguments pairs each model with the grids of the same camera: model
            // 0 with grids 0 and model 1 with grids 1.
            var calibrator = StereoCalibrator.CreateForCameras(cameraModels[0], AllCameraGrids[0], cameraModels[1], AllCameraGrids[1], _unitName);
                
            RigidTransform3D? initialTransform = null;
            var calibration = calibrator.Compute(ref initialTransform);
            // Gives one error per stereo grid, taken from the calibration's raw mapper using that
            // grid's image points in both cameras.
            var reprojectionErrors = calibrator.StereoGrids.Select(g => 
                calibration.RawMapper.ComputeEpipolarErrorUndist(g.ImagePointsPx0, g.ImagePointsPx1)).ToArray();

            return new IComputedCalibration[]
            {
                new StandardCalibration3D(calibration)
                {
                    ImageReprojectionErrorsPx = reprojectionErrors,
                },
            };
        }

        /// <inheritdoc />
        protected override async Task<CalibrationGridPoints[]> FindGridPoints(ImageB[] detectionImages)
        {
            // Exactly two images are expected: index 0 from the first camera and index 1 from the
            // second.
            if (detectionImages.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of images is invalid!", nameof(detectionImages));
            }

            var tasks = new Task<CalibrationGridPoints>[2];
            for (var index = 0; index < tasks.Length; index++)
            {
                // Copies the loop index so each lambda captures its own value. Capturing index
                // itself would let both tasks read its final value of 2 and index past the end of
                // the array.
                var ci = index;
                tasks[index] = Task.Run(() =>
                {
                    var detectionResult = GridFinder.TryFindPoints(detectionImages[ci],
                        out var gridPoints);
                    // A failed detection becomes a null entry at that camera's position instead of
                    // an exception.
                    return detectionResult != MarkerDetectionResult.Successful ? null : gridPoints;
                });
            }

            // WhenAll returns the results in the order of the tasks, so the first camera's grid
            // points stay at index 0.
            return await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected override CameraModel[] ComputeCameraModels(CameraModelComputer modelComputer,
            IReadOnlyList<CalibrationGridPoints>[] cameraGrids, bool modelNullOnError)
        {
            if (cameraGrids.Length != 2)
            {
                throw new ArgumentException("Logic error - the number of input data is invalid!", nameof(cameraGrids));
            }

            CameraModel firstCameraModel = null, secondCameraModel = null;
            // The two models are computed concurrently. Each lambda writes only its own local, so
            // the two branches never write to the same variable.
            Parallel.Invoke(
                () =>
                {  
                    // An existing model replaces the computation only when the full model computer
                    // is in use; any other computer always computes from the grids.
                    if (ReferenceEquals(modelComputer, _totalModelComputer) &&
                        _firstExistingCameraModel != null)
                    {
                        firstCameraModel = _firstExistingCameraModel;
                    }
                    else
                    {
                        firstCameraModel = CalibrationHelper.TryComputeCameraModel(modelComputer, cameraGrids[0], _firstCameraInfo,
                            modelNullOnError);
                    }
                },
                () =>
                {
                    if (ReferenceEquals(modelComputer, _totalModelComputer) &&
                        _secondExistingCameraModel != null)
                    {
                        secondCameraModel = _secondExistingCameraModel;
                    }
                    else
                    {
                        secondCameraModel = CalibrationHelper.TryComputeCameraModel(modelComputer, cameraGrids[1], _secondCameraInfo,
                            modelNullOnError);
                    }
                });

            // The returned order matches cameraGrids: the first camera, then the second.
            return new[] { firstCameraModel, secondCameraModel };
        }
    }
}
