using System;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using Privenex.Application.Requests.Calibration.Services;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>A computed camera model handed to the UI; the services cast back to it to reach <see cref="CameraModel"/>.
    /// It is also the camera's <see cref="CameraModelCalibration"/>, the form that pose and simple calibrations take.</summary>
    internal class ComputedCameraModel : CameraModelCalibration, IComputedCameraModel
    {
        public ComputedCameraModel(CameraModel cameraModel) : base(cameraModel)
        {
            CameraModel = cameraModel ?? throw new ArgumentNullException(nameof(cameraModel));
        }

        public new CameraModel CameraModel { get; }

        public Size2I FullImageSizePx => CameraModel.FullImageSizePx;
    }
}
