// Stand-in for GalriNor.Calibration, which no registry here serves: object poses, undistortion within a region of interest, and camera rays.
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.Pose
{
    /// <summary>Rigid pose of an object relative to the world.</summary>
    public partial class ObjectPose
    {
        public ObjectPose(RigidTransform3D transform) { Transform = transform; }
        public RigidTransform3D Transform { get; }
        public static ObjectPose Identity => new ObjectPose(RigidTransform3D.Identity);
    }
}

namespace GalriNor.Calibration.Intrinsics.Distorter
{
    /// <summary>Undistorts points given in a region of interest of the camera image.</summary>
    public class RoiPointDistorter
    {
        public RoiPointDistorter(CameraModel cameraModel, Rectangle2I roi)
        {
            CameraModel = cameraModel;
            Roi = roi;
        }

        public CameraModel CameraModel { get; }
        public Rectangle2I Roi { get; }

        /// <summary>Undistorted full-image position of a region-of-interest point.</summary>
        public Point2D Undistort(Point2D roiPx) => CameraModel.Undistort(new Point2D(roiPx.X + Roi.X, roiPx.Y + Roi.Y));
    }

    public static class RoiPointDistorterExtensions
    {
        public static Point2D ToUndistortedPoint(this Point2D roiPx, RoiPointDistorter distorter) => distorter.Undistort(roiPx);

        /// <summary>Null when the undistorted point leaves the camera image.</summary>
        public static Point2D? ToUndistortedPointNullable(this Point2D roiPx, RoiPointDistorter distorter)
        {
            var p = distorter.Undistort(roiPx);
            var size = distorter.CameraModel.FullImageSizePx;
            return p.X < 0 || p.Y < 0 || p.X >= size.Width || p.Y >= size.Height ? null : p;
        }
    }
}

namespace GalriNor.Calibration.Pose.Projection
{
    /// <summary>A pinhole projection at the origin looking along +Z.</summary>
    public class RawCameraProjection
    {
        public RawCameraProjection(string name, CameraMatrix matrix) { Name = name; Matrix = matrix; }
        public string Name { get; }
        public CameraMatrix Matrix { get; }
    }

    public class CameraRayTracer
    {
        private readonly RawCameraProjection _projection;

        public CameraRayTracer(RawCameraProjection projection) { _projection = projection; }

        /// <summary>Ray from the camera centre through an undistorted image point.</summary>
        public ParametricLine3D GetRay3D(Point2D undistortedPx)
        {
            var m = _projection.Matrix;
            return new ParametricLine3D(new Point3D(0, 0, 0), new Vector3D((undistortedPx.X - m.Cx) / m.Fx, (undistortedPx.Y - m.Cy) / m.Fy, 1));
        }
    }
}
