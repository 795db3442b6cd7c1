/*
 * Declares how a stereo calibration gets a coordinate system from one detected grid per camera. It
 * returns the new calibration with an average reprojection error in pixels, and stereoPoseScale
 * defaults to 1. It also declares how several 3D calibrations are laid out together with their
 * camera infos.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IStereoCoordinateSystemService
    {
        (IComputedCalibration3D calibration, double avgReErr0Px) DetectCoordinateSystem(
            IComputedCalibration3D calibration,
            DetectedGridDto firstGrid,
            DetectedGridDto secondGrid,
            CalibrationGridInfoDto gridInfoDto,
            double gridDistanceToReferencePlane,
            double stereoPoseScale = 1);
        /// <summary>
        /// The two layout overloads differ only in how the origins are given: a single distance
        /// between grid origins, or a list of 2D world origins.
        /// </summary>
        void ConfigureLayout(IReadOnlyList<IComputedCalibration3D> computedCalibrations3d, IReadOnlyList<StereoCameraInfoDto> stereoCameraInfoDtos, double gridOriginsDistance);
        void ConfigureLayout(IReadOnlyList<IComputedCalibration3D> computedCalibrations3d, IReadOnlyList<StereoCameraInfoDto> stereoCameraInfoDtos, IReadOnlyList<Point2D> worldOrigins);
    }
}
