// Stand-in for GalriNor.Calibration, which no registry here serves: the pose directions, the coordinate-system centre and the incremental coordinate system that Privenex.Domain.Persistence applies to 2D calibrations.
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Pose
{
    public static class ObjectPoseDirectionExtensions
    {
        extension(ObjectPose pose)
        {
            /// <summary>The pose's transform maps world points into the camera frame.</summary>
            public RigidTransform3D WorldToCamera => pose.Transform;

            public RigidTransform3D CameraToWorld => pose.Transform.Invert();

            public static ObjectPose FromWorldToCamera(RigidTransform3D worldToCamera) => new ObjectPose(worldToCamera);

            public static ObjectPose FromCameraToWorld(ref RigidTransform3D cameraToWorld) => new ObjectPose(cameraToWorld.Invert());
        }
    }
}

namespace GalriNor.Calibration.Mono2D
{
    public static class MonoIncrementalCsExtensions
    {
        public static GalriNor.Calibration.CoordinateSystem.CoordinateSystemProvider GetCsProvider(this MonoMapper mapper) =>
            new GalriNor.Calibration.CoordinateSystem.CoordinateSystemProvider(mapper.ImageToWorld(new Point2D(mapper.RoiPx.Width / 2.0, mapper.RoiPx.Height / 2.0)),
                w => mapper.WorldToImage(w), mapper.RoiPx.Width, mapper.RoiPx.Height, mapper.AveragePixelSize);

        /// <summary>
        /// Moves every camera's world plane by the pose: the in-plane rotation and translation of
        /// the pose's transform are composed into each camera's image-to-world mapping.
        /// </summary>
        public static void AddIncrementalCoordinateSystem(this IReadOnlyList<MonoCalibration> calibrations, JoinedMonoMapper joinedMapper, ObjectPose incrementalCs)
        {
            var t = incrementalCs.Transform;
            var m = t.Mat3X3;
            foreach (var c in calibrations.Select(calibration => calibration.Coordinates))
            {
                var scale = c.WorldScale == 0 ? 1 : c.WorldScale;
                (c.A, c.B, c.C, c.D, c.E, c.F) = (
                    m.M00 * c.A + m.M01 * c.D, m.M00 * c.B + m.M01 * c.E, m.M00 * c.C + m.M01 * c.F + t.TVec3.X / scale,
                    m.M10 * c.A + m.M11 * c.D, m.M10 * c.B + m.M11 * c.E, m.M10 * c.C + m.M11 * c.F + t.TVec3.Y / scale);
            }
        }
    }
}
