// Stand-in for GalriNor.Calibration, which no registry here serves: the coordinate system of a camera pair from a grid both cameras see (least-squares rigid fit of the triangulated grid points), calibrations cloned with a coordinate system or a scaled pose, shifted along the camera direction, and camera layouts applied to camera-pair calibrations.
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Pose;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Stereo3D
{
    public partial class StereoCalibration
    {
        public Size2I FullImageSize1Px => CameraModel1.FullImageSizePx;

        /// <summary>The default coordinate system as the pose of the world in camera 0 (see TryCreateDefaultRightHandedCoordinateSystem).</summary>
        public ObjectPose CreateDefaultCoordinateSystem() => new ObjectPose(TryCreateDefaultRightHandedCoordinateSystem().Invert());

        /// <summary>
        /// A copy whose world is given by the pose of the world in camera 0 and whose stereo pose
        /// translation is scaled by poseScale; the camera models are replaced where given.
        /// </summary>
        public StereoCalibration CloneWith(ObjectPose coordinateSystem, double poseScale, CameraModel cameraModel0 = null, CameraModel cameraModel1 = null)
        {
            var clone = CreateShallowCopy();
            clone.CameraModel0 = cameraModel0 ?? CameraModel0;
            clone.CameraModel1 = cameraModel1 ?? CameraModel1;
            clone.StereoPose = StereoPose.WithScaledTVec(poseScale);
            clone.CoordinateSystem = (RigidPose3D?)coordinateSystem.CameraToWorld.ToRigidPose();
            clone.HasExplicitCoordinateSystem = true;
            return clone;
        }

        /// <summary>A copy whose world origin is moved towards the camera by the offset (away from it when negative).</summary>
        public StereoCalibration CreateShifted(CoordinateSystemOffset offset)
        {
            var clone = CreateShallowCopy();
            var pose = CoordinateSystem.Pose?.ToRigidTransform3D() ?? RigidTransform3D.Translation(0, 0, -CoordinateSystem.WorkingDistance * WorldScale);
            var shift = CoordinateSystem.TowardsCameraDirection * -offset.DistanceTowardsCamera;
            clone.CoordinateSystem = (RigidPose3D?)(RigidTransform3D.Translation(shift) * pose).ToRigidPose();
            return clone;
        }
    }

    public partial class StereoGridPoints
    {
        /// <summary>Grid positions times the grid unit distance of the common points (empty unless extracted from grids).</summary>
        public IReadOnlyList<Point3D> WorldPoints { get; private init; } = Array.Empty<Point3D>();

        /// <summary>The grid points both cameras found, with their world positions on the grid.</summary>
        public static StereoGridPoints ExtractCommonPoints(CalibrationGridPoints first, CalibrationGridPoints second)
        {
            var world = CoordinateSystemDetector3D.ExtractCommonPoints(first, second, out var pts0, out var pts1);
            return new StereoGridPoints(pts0, pts1) { WorldPoints = world };
        }
    }

    public static partial class StereoCoordinateSystemDetector
    {
        /// <summary>
        /// The pose of the grid in the mapper's world: the triangulated common points fitted rigidly onto
        /// their grid positions; the error is the mean distance in camera 0 of the grid points reprojected.
        /// </summary>
        public static ObjectPose FindGridPose(StereoCalibrationMapper mapper, StereoGridPoints grid, out double avgReErr0Px)
        {
            if (grid.WorldPoints.Count < 3)
                throw new InvalidOperationException("At least three grid points seen by both cameras are needed.");
            var triangulated = mapper.TriangulateWorldPositionsMt(grid.ImagePointsPx0.ToArray(), grid.ImagePointsPx1.ToArray());
            var gridToWorld = RigidFit.Fit(triangulated, grid.WorldPoints).Invert();
            avgReErr0Px = grid.WorldPoints
                .Select((w, i) => mapper.WorldToImage(gridToWorld.Map(w), true) is { } px ? px.DistanceTo(grid.ImagePointsPx0[i]) : double.NaN)
                .Average();
            return new ObjectPose(gridToWorld);
        }
    }
}

namespace GalriNor.Calibration.Common.CameraLayout
{
    public static class StereoCameraLayoutExtensions
    {
        /// <summary>Places the world of camera pair i where the layout puts unit i.</summary>
        public static void ConfigureLayout(this ICameraLayout layout, IReadOnlyList<StereoCalibration> calibrations) =>
            JoinedStereoConfigurator.ConfigureCalibrations(layout, calibrations);
    }
}
