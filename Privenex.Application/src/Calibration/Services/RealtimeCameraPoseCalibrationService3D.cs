/*
 * Runs the 3D camera pose calibration on the latest live images of the cameras named by the camera
 * info, checking camera resolutions through CalibrationHelper when constructed.
 */
using System;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Calibration.Services
{
    public class RealtimeCameraPoseCalibrationService3D : CameraPoseCalibrationService3DBase
    {
        private readonly ICameraGroupManager _cameraManager;
        private readonly string[] _cameraIds;

        public RealtimeCameraPoseCalibrationService3D(ICameraInfo cameraInfo,
            IComputedCalibration cam0CameraModel,
            IComputedCalibration cam1CameraModel,
            ICameraGroupManager cameraManager,
            IImageRepository<Calibration3D> calibrationRepository,
            string lengthUnitName) :
            base(cam0CameraModel, cam1CameraModel, calibrationRepository, lengthUnitName)
        {
            _cameraManager = cameraManager ?? throw new ArgumentNullException(nameof(cameraManager));
            _cameraIds = cameraInfo.GetCameraIds();

            CalibrationHelper.CheckCameraResolutions(cameraInfo, _cameraManager);
        }

        /// <summary>
        /// Takes whatever the manager holds at call time, so repeated calls can return different
        /// frames.
        /// </summary>
        protected override RetainableList<CameraImageB>? GetDetectionImages()
        {
            // The manager's list is disposed when the method returns, after ToRetainableList has
            // built the returned list; a null result from the manager passes through as null.
            using var images = _cameraManager.GetLastImagesById(_cameraIds);
            return images?.ToRetainableList(true);
        }
    }
}
