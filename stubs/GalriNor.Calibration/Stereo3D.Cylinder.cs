// Stand-in for GalriNor.Calibration, which no registry here serves: an infinite cylinder, the cylindrical coordinate system it gives a camera pair (Z along the axis, X towards a chosen surface point) and camera-pair calibrations cloned with a coordinate system or moved into a further one.
using GalriNor.Calibration.Pose;
using GalriNor.Calibration.StereoMatching.Curves;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.StereoMatching.Curves
{
    /// <summary>A cylinder of the given radius around the line through P0 along ZAxis.</summary>
    public class InfiniteCylinder3D
    {
        public InfiniteCylinder3D(Point3D p0, UVector3D zAxis, double radius)
        {
            P0 = p0;
            ZAxis = zAxis;
            Radius = radius;
        }

        public Point3D P0 { get; set; }
        public UVector3D ZAxis { get; set; }
        public double Radius { get; set; }
    }
}

namespace GalriNor.Calibration.Stereo3D
{
    public static partial class StereoCoordinateSystemDetector
    {
        /// <summary>
        /// The cylindrical coordinate system as the transform from the present world into it: origin on the
        /// axis level with <paramref name="xOrigin"/>, Z along the axis, X from the axis towards that point.
        /// </summary>
        public static ObjectPose ComputeCylindricalX(InfiniteCylinder3D cylinder, Point3D xOrigin)
        {
            var z = cylinder.ZAxis.Vec3;
            var toPoint = (Vector3D)xOrigin - (Vector3D)cylinder.P0;
            var origin = (Vector3D)cylinder.P0 + z * toPoint.Dot(z);
            var x = ((Vector3D)xOrigin - origin).GetNormalizedVector();
            if (!(x.Length > 0))
                x = z.GetOrthogonal().GetNormalizedVector();
            var y = z.Cross(x);
            var r = Mat3D.FromRowSpan9(new[] { x.X, x.Y, x.Z, y.X, y.Y, y.Z, z.X, z.Y, z.Z });
            return new ObjectPose(new RigidTransform3D(RotationMat3D.FromMat3D(r, false), -(r * origin)));
        }
    }

    public partial class StereoCalibration
    {
        /// <summary>A copy with the given coordinate system whose stereo pose translation is scaled by poseScale.</summary>
        public StereoCalibration CloneWith(StereoCoordinateSystem coordinateSystem, double poseScale)
        {
            var clone = CreateShallowCopy();
            clone.StereoPose = StereoPose.WithScaledTVec(poseScale);
            clone.CoordinateSystem = coordinateSystem;
            return clone;
        }
    }

    public static class StereoIncrementalCsExtensions
    {
        /// <summary>
        /// Moves every calibration's world by the pose's transform (old world to new world), composed after its
        /// camera-to-world pose; a calibration without a pose has its world at the working distance.
        /// </summary>
        public static void AddIncrementalCoordinateSystem(this IReadOnlyList<StereoCalibration> calibrations, IEnumerable<StereoCalibrationMapper> mappers, ObjectPose incrementalCs)
        {
            foreach (var c in calibrations)
            {
                var pose = c.CoordinateSystem.Pose?.ToRigidTransform3D() ?? RigidTransform3D.Translation(0, 0, -c.CoordinateSystem.WorkingDistance * c.WorldScale);
                c.CoordinateSystem = (RigidPose3D?)(incrementalCs.Transform * pose).ToRigidPose();
                c.HasExplicitCoordinateSystem = true;
            }
        }
    }
}
