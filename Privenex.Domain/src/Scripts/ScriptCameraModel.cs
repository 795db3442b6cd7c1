/*
 * Exposes a camera model's intrinsic calibration and calibration statistics to scripts as
 * read-only properties. Each property reads the wrapped model at the moment it is accessed instead
 * of copying values at construction. Scripts therefore see the model's current state.
 */
using System;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using Privenex.Domain.Scripts.Probes;

namespace Privenex.Domain.Scripts
{
    public class ScriptCameraModel : IScriptCameraModel
    {
        private readonly CameraModel _cameraModel;

        public ScriptCameraModel(CameraModel cameraModel)
        {
            // Rejecting null here lets every getter dereference the model directly; the nested
            // Info, Matrix and Distortions objects are not checked.
            _cameraModel = cameraModel ?? throw new ArgumentNullException(nameof(cameraModel));
        }

        public string CameraId => _cameraModel.CameraId;

        public double ReprojectionErrorPx => _cameraModel.Info.ReprojectionErrorPx;

        public double CoveredAreaPercent => _cameraModel.Info.CoveredAreaPercent;

        public double MaxDistortionMovement => _cameraModel.MaxDistortionMovement;

        public Size2I FullImageSizePx => _cameraModel.FullImageSizePx;

        /// <summary>
        /// A new point is built on each read, for example Fx 1200 and Fy 1198 give (1200, 1198).
        /// </summary>
        public Point2D FocalLengthPx => new Point2D(_cameraModel.Matrix.Fx, _cameraModel.Matrix.Fy);

        public Point2D PrincipalPointPx => _cameraModel.Matrix.PrincipalPointPx;

        public double DistortionCoefficientK1 => _cameraModel.Distortions.K1;

        public double DistortionCoefficientK2 => _cameraModel.Distortions.K2;

        public double DistortionCoefficientP1 => _cameraModel.Distortions.P1;

        public double DistortionCoefficientP2 => _cameraModel.Distortions.P2;

        public double DistortionCoefficientK3 => _cameraModel.Distortions.K3;

        public int DetectedImageCount => _cameraModel.Info.DetectedImageCount;

        public double MaxDistortionErrorPx => _cameraModel.MaxDistortionErrorPx;
    }
}
