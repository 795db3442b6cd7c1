using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.CoordinateSystem;

namespace Privenex.Application.Calibration.Services
{
    internal static partial class CalibrationHelper
    {
        /// <summary>The camera model of the grids for the given camera; null on failure when <paramref name="modelNullOnError"/>.</summary>
        public static SingleCameraModel TryComputeCameraModel(CameraModelComputer modelComputer, IReadOnlyCollection<CalibrationGridPoints> grids,
            CameraInfo cameraInfo, bool modelNullOnError) =>
            TryComputeCameraModel(modelComputer, grids, cameraInfo.CameraId, cameraInfo.CameraModelName, false, modelNullOnError);

        /// <summary>
        /// The calibrations moved from the grid plane to the reference plane, which lies
        /// <paramref name="gridDistanceToReferencePlane"/> further from the cameras.
        /// </summary>
        public static MonoCalibration[] CreateBackShifted(decimal gridDistanceToReferencePlane, IReadOnlyList<MonoCalibration> calibrations) =>
            calibrations.Select(c => c.CreateShifted(CoordinateSystemOffset.TowardsCamera(-(double)gridDistanceToReferencePlane))).ToArray();
    }
}
