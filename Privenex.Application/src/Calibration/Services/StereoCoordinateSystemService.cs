using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Pose;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Calibration.Services
{
    public class StereoCoordinateSystemService : IStereoCoordinateSystemService
    {
        /// <summary>
        /// Detects the coordinate system from calibration grids and returns a calibration
        /// with a uniformly scaled grid pose and a coordinate system origin shifted away
        /// from the camera by the given distance.
        /// </summary>
        /// <param name="calibration">Stereo computed calibration.</param>
        /// <param name="firstGrid">Detected grid in the first camera image.</param>
        /// <param name="secondGrid">Detected grid in the second camera image.</param>
        /// <param name="gridInfoDto">Calibration grid info.</param>
        /// <param name="gridDistanceToReferencePlane">
        /// Distance from grid to reference plane (camera plane). A positive shift is away from the camera
        /// along the outward-pointing grid normal.
        /// </param>
        /// <param name="stereoPoseScale">
        /// Uniform scaling factor applied to all stereo poses (both camera rotations and origins)
        /// before the coordinate system is detected. This is used to compensate for stereo calibration
        /// pose errors caused by non-uniform pixel size across the calibration grid images.
        /// Default is 1.0 (no scaling).
        /// </param>
        /// <returns>
        /// A tuple composed of:
        /// <list type="bullet">
        /// <item>
        /// <description><see cref="IComputedCalibration3D"/> with the corrected stereo pose and the shifted coordinate system.</description>
        /// </item>
        /// <item>
        /// <description>The average reprojection error (in pixels) reported by the grid pose detection.</description>
        /// </item>
        /// </list>
        /// </returns>
        public (IComputedCalibration3D calibration, double avgReErr0Px) DetectCoordinateSystem(IComputedCalibration3D calibration,
            DetectedGridDto firstGrid, DetectedGridDto secondGrid, CalibrationGridInfoDto gridInfoDto,
            double gridDistanceToReferencePlane, double stereoPoseScale = 1.0)
        {
            // Only the concrete StandardCalibration3D exposes the underlying stereo calibration,
            // so any other implementation of the interface is rejected here.
            if (!(calibration is StandardCalibration3D computedCalibration3D))
                throw new ArgumentException("Stereo calibration is required.", nameof(calibration));

            // Zero is rejected because the pose is cloned with a factor of 1.0 / stereoPoseScale,
            // which would be infinite.
            if (stereoPoseScale == 0)
                throw new ArgumentException("Stereo pose scale must not be zero.", nameof(stereoPoseScale));

            var gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfoDto);
            var stereo = computedCalibration3D.Calibration;

            var firstImageSize = stereo.FullImageSize0Px;
            var secondImageSize = stereo.FullImageSize1Px;

            var first = new CalibrationGridPoints(firstImageSize, gridInfo, firstGrid.GridPoints, firstGrid.GridPositions);
            var second = new CalibrationGridPoints(secondImageSize, gridInfo, secondGrid.GridPoints, secondGrid.GridPositions);
            // Pose detection works only on grid points seen in both images, so each view's points
            // are reduced to their common subset.
            var stereoGrid = StereoGridPoints.ExtractCommonPoints(first, second);

            // Apply pre-scaling to compensate for stereo calibration pose errors.
            var stereoComputed = stereo.CloneWith(ObjectPose.Identity, 1.0 / stereoPoseScale);

            // The grid pose is searched on the pre-scaled clone, so the scale already affects the
            // detected pose and the reported reprojection error.
            var gridPose = StereoCoordinateSystemDetector.FindGridPose(stereoComputed.RawMapper, stereoGrid, out var avgReErr0Px);
            // Scale 1.0 here because the pre-scaling is already part of stereoComputed and must
            // not be applied twice.
            var correctedCalibration = stereoComputed.CloneWith(gridPose, 1.0);
                       
            // The shift runs along the outward grid normal. A positive distance moves the origin
            // away from the camera.
            var offset = CoordinateSystemOffset.AwayFromCamera(gridDistanceToReferencePlane);
            return (new StandardCalibration3D(correctedCalibration.CreateShifted(offset)), avgReErr0Px);
        }

        /// <summary>
        /// Arranges several stereo units along a horizontal line spaced by gridOriginsDistance.
        /// Only the first camera info of each pair is used, and every calibration must be a
        /// StandardCalibration3D or the cast throws.
        /// </summary>
        public void ConfigureLayout(IReadOnlyList<IComputedCalibration3D> computedCalibrations3d, IReadOnlyList<StereoCameraInfoDto> stereoCameraInfoDtos, double gridOriginsDistance)
        {
            var cameraInfos = stereoCameraInfoDtos.ConvertAllToArray(item => CalibrationInfoAssembler.CreateDomainCameraInfo(item.FirstCameraInfo));
            var computedCalibrations = computedCalibrations3d.ConvertAllToArray(c => ((StandardCalibration3D)c).Calibration);

            var layout = PlanarCameraLayout.CreateHorizontal(gridOriginsDistance, cameraInfos);            
            layout.ConfigureLayout(computedCalibrations);
        }

        /// <summary>
        /// Places each stereo unit at its own world origin. The three lists are matched by index,
        /// so their order must agree.
        /// </summary>
        public void ConfigureLayout(IReadOnlyList<IComputedCalibration3D> computedCalibrations3d, IReadOnlyList<StereoCameraInfoDto> stereoCameraInfoDtos, IReadOnlyList<Point2D> worldOrigins)
        {
            // Counts are checked up front so the index-based pairing in the loop cannot go out of
            // range or silently drop units.
            if (computedCalibrations3d.Count != stereoCameraInfoDtos.Count)
            {
                throw new ArgumentException("The number of 3D calibrations and camera infos must be equal.");
            }
            if (computedCalibrations3d.Count != worldOrigins.Count)
            {
                throw new ArgumentException("The number of 3D calibrations and world origins must be equal.");
            }

            var cameraInfos = stereoCameraInfoDtos.ConvertAllToArray(CalibrationInfoAssembler.CreateDomainCameraInfo);
            var computedCalibrations = computedCalibrations3d.ConvertAllToArray(c => ((StandardCalibration3D)c).Calibration);
            var layout = new FreeformCameraLayout();
            for (int i = 0; i < worldOrigins.Count; i++)
            {
                layout.AddCameraUnit(cameraInfos[i], worldOrigins[i]);
            }
            layout.ConfigureLayout(computedCalibrations);
        }
    }
}
