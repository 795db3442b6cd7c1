/*
 * Defines the 2D and 3D forms of a calibration summary. The 2D form adds nothing to the base and
 * only forwards its arguments, whose checks and copies happen in CalibrationInfoBase. The 3D form
 * also keeps a stereo camera index mapper, the distances between cameras and the stereo angles in
 * degrees.
 */
using System.Collections.Generic;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Calibrations
{
    /// <summary>
    /// Created by Calibration2D.GetCalibrationInfo.
    /// </summary>
    public class CalibrationInfo2D : CalibrationInfoBase
    {
        public CalibrationInfo2D(
            IReadOnlyList<string> cameraIds, IReadOnlyList<string> cameraModelNames,
            IReadOnlyList<Size2I> maxCameraResolutionsPx, IReadOnlyList<int> focalLengthsPx, IReadOnlyList<double> workingDistances,
            string unitName, double scaleCompensationFactor, string detailedInfoString,
            double? cameraOriginsDistance,
            LegacyCalibrationIssues issues, double? maxCoordinateSystemErrorPx)
            : base(cameraIds, cameraModelNames, maxCameraResolutionsPx, focalLengthsPx, workingDistances, unitName, scaleCompensationFactor, detailedInfoString, cameraOriginsDistance, issues, maxCoordinateSystemErrorPx)
        {
        }
    }

    public class CalibrationInfo3D : CalibrationInfoBase
    {
        /// <summary>
        /// The three stereo-specific arguments are stored as passed, with no null or length checks;
        /// the base constructor validates only the shared ones.
        /// </summary>
        public CalibrationInfo3D(
            IReadOnlyList<string> cameraIds, IReadOnlyList<string> cameraModelNames,
            IReadOnlyList<Size2I> maxCameraResolutionsPx, IReadOnlyList<int> focalLengthsPx, IReadOnlyList<double> workingDistances,
            IReadOnlyList<double> distancesBetweenCameras, IReadOnlyList<double> stereoAnglesDeg,
            string unitName, double scaleCompensationFactor, string detailedInfoString,
            double? cameraOriginsDistance,
            LegacyCalibrationIssues issues, double? maxCoordinateSystemErrorPx,
            IStereoCameraIndexMapper stereoCameraIndexMapper)
            : base(cameraIds, cameraModelNames, maxCameraResolutionsPx, focalLengthsPx, workingDistances, unitName, scaleCompensationFactor, detailedInfoString, cameraOriginsDistance, issues, maxCoordinateSystemErrorPx)
        {
            StereoCameraIndexMapper = stereoCameraIndexMapper;
            // Stored by reference: unlike the base lists, these are not copied into new arrays.
            DistancesBetweenCameras = distancesBetweenCameras;
            StereoAnglesDeg = stereoAnglesDeg;
        }

        public IStereoCameraIndexMapper StereoCameraIndexMapper { get; }
        public IReadOnlyList<double> DistancesBetweenCameras { get; }
        public IReadOnlyList<double> StereoAnglesDeg { get; }
    }
}
