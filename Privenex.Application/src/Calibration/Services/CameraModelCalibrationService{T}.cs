/*
 * Calibrates the intrinsic model of a single camera from calibration grid images, on top of a grid
 * calibration base that is generic over the stored calibration type. The base holds the collected
 * grids in AllCameraGrids, which ComputeAndGetCalibration feeds through the ComputeCameraModels
 * override. Grid detection and model fitting each require exactly one input, and treat any other
 * count as a logic error. Direct model computation and centered models are handed to a separately
 * created non-generic service.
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
using GalriNor.Types;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services
{
    public class CameraModelCalibrationService<T> : GridCalibrationServiceBase<T>, ICameraModelCalibrationService, ICalibrationService where T : class, ICalibration
    {
        private readonly string _cameraId;
        private readonly string _cameraModelName;
        private readonly bool _cameraIsNonTrackable;

        /// <summary>
        /// Model computer used by ComputeAndGetCalibration, built once with the library's default
        /// OpenCV undistortion termination criteria; ComputeCameraModels takes its computer as a
        /// parameter, so other callers may supply a different one.
        /// </summary>
        private readonly CameraModelComputer _totalModelComputer;

        public CameraModelCalibrationService(
            CameraInfoDto cameraInfo,
            CalibrationGridInfoDto gridInfo,
            IGridImagesProvider gridImagesProvider,
            IImageRepository<T> calibrationRepository)
            : base(gridInfo, gridImagesProvider, calibrationRepository)
        {
            _cameraId = cameraInfo.CameraId;
            _cameraModelName = cameraInfo.ModelName;
            _cameraIsNonTrackable = cameraInfo.IsCameraNonTrackable;
            _totalModelComputer = new CameraModelComputer()
            {
                UndistortCriteria = PointUndistortTerminationCriteria.DefaultOpenCv
            };
        }

        /// <summary>
        /// Returns the single model in a one-element array to match the per-camera array shape of
        /// the signature; for example, cameraGrids.Length 2 throws before any fitting starts.
        /// </summary>
        protected override SingleCameraModel[] ComputeCameraModels(CameraModelComputer modelComputer, IReadOnlyCollection<CalibrationGridPoints>[] cameraGrids, bool modelNullOnError)
        {
            if (cameraGrids.Length != 1)
            {
                throw new ArgumentException("Logic error - the number of input data is invalid!", nameof(cameraGrids));
            }

            // ComputeAndGetCalibration passes false for modelNullOnError and treats a null model
            // returned under that flag as a logic error.
            var totMod = CalibrationHelper.TryComputeCameraModel(modelComputer, cameraGrids[0], _cameraId, _cameraModelName, _cameraIsNonTrackable, modelNullOnError);

            return new SingleCameraModel[] { totMod };
        }

        protected override Task<CalibrationGridPoints[]> FindGridPoints(ImageB[] detectionImages)
        {
            if (detectionImages.Length != 1)
            {
                throw new ArgumentException("Logic error - the number of images is invalid!", nameof(detectionImages));
            }

            // A detection result other than Valid gives a null element rather than an exception.
            // The work runs synchronously and is returned as an already completed task.
            var foundGrid = GridFinder.TryFindPoints(detectionImages[0], out var localGrid) == MarkerDetectionResult.Valid ? localGrid : null;
            return Task.FromResult(new CalibrationGridPoints[] { foundGrid });
        }

        // The model computation from given grids and the centered model are those of the registered service.
        public IComputedCameraModel Compute(IReadOnlyList<DetectedGridDto> grids, CameraInfoDto cameraInfo, CalibrationGridInfoDto gridInfo,
            GalriNor.Types.Geometry.Size2I imageSize, bool useComplexDistortions) =>
            new CameraModelCalibrationService().Compute(grids, cameraInfo, gridInfo, imageSize, useComplexDistortions);

        /// <summary>
        /// Like Compute, the call goes to a new service built without arguments, so none of this
        /// instance's camera fields or grids take part.
        /// </summary>
        public IComputedCameraModel CreateCentered(CameraInfoDto cameraInfoDto, double focalLengthPx) =>
            new CameraModelCalibrationService().CreateCentered(cameraInfoDto, focalLengthPx);

        public IComputedCalibration ComputeAndGetCalibration()
        {
            // A camera with no collected grids leaves nothing to fit, so the method returns null
            // instead of throwing; for example, AllCameraGrids holding one empty collection gives
            // null.
            if (AllCameraGrids.Any(item => item.Count == 0))
            {
                return null;
            }

            // False is passed for modelNullOnError, which is why a null model in the result is
            // treated below as a logic error rather than a detection miss.
            var allModels = ComputeCameraModels(_totalModelComputer, AllCameraGrids, false);
            if (allModels.Any(item => item == null))
            {
                throw new InvalidOperationException("Logic error - there should have been an exception instead of returning null.");
            }

            if (allModels.Length != 1)
            {
                throw new ArgumentException("Logic error - the number of camera models is invalid!", "cameraModels");
            }

            return new CameraModelCalibration(allModels[0]);
        }
    }
}
