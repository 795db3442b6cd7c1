// Stand-in for GalriNor.Calibration, which no registry here serves: the world coordinate system as one camera sees it on its measuring plane (origin and axis points that fall inside the camera's region of interest), and the plane mappers of a camera pair.
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Plane;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Calibration.CoordinateSystem
{
    /// <summary>World origin and the end points of the X and Y axes of a displayed coordinate system.</summary>
    public readonly struct CoordinateSystemDisplayInfo
    {
        public CoordinateSystemDisplayInfo(Point2D origin, Point2D pointX, Point2D pointY)
        {
            Origin = origin;
            PointX = pointX;
            PointY = pointY;
        }

        public Point2D Origin { get; }
        public Point2D PointX { get; }
        public Point2D PointY { get; }
    }

    /// <summary>The world plane's coordinate system seen through one camera's region of interest.</summary>
    public class CoordinateSystemProvider
    {
        private readonly Func<Point2D, Point2D?> _worldToRoiPx;
        private readonly int _roiWidthPx, _roiHeightPx;
        private readonly double _pixelSize;

        public CoordinateSystemProvider(Point2D centerPoint, Func<Point2D, Point2D?> worldToRoiPx, int roiWidthPx, int roiHeightPx, double pixelSize)
        {
            CenterPoint = centerPoint;
            _worldToRoiPx = worldToRoiPx;
            _roiWidthPx = roiWidthPx;
            _roiHeightPx = roiHeightPx;
            _pixelSize = pixelSize;
        }

        /// <summary>World position of the centre of the camera's region of interest.</summary>
        public Point2D CenterPoint { get; }

        public Point2D WorldOrigin => new Point2D(0, 0);

        /// <summary>
        /// Axes of axisLengthFraction times half the region's smaller side (in world units) from the origin,
        /// which is first rounded to the largest power of ten not above maxRoundingFactor times that length;
        /// null when the origin or an axis end falls outside the region.
        /// </summary>
        public CoordinateSystemDisplayInfo? GetInfoForOrigin(Point2D origin, double maxRoundingFactor, double axisLengthFraction)
        {
            double length = axisLengthFraction * Math.Min(_roiWidthPx, _roiHeightPx) / 2 * _pixelSize;
            if (!(length > 0))
                return null;
            if (maxRoundingFactor > 0)
            {
                double step = Math.Pow(10, Math.Floor(Math.Log10(maxRoundingFactor * length)));
                origin = new Point2D(Math.Round(origin.X / step) * step, Math.Round(origin.Y / step) * step);
            }
            var info = new CoordinateSystemDisplayInfo(origin, new Point2D(origin.X + length, origin.Y), new Point2D(origin.X, origin.Y + length));
            return IsInside(info.Origin) && IsInside(info.PointX) && IsInside(info.PointY) ? info : null;
        }

        private bool IsInside(Point2D world) =>
            _worldToRoiPx(world) is { } px && px.X >= 0 && px.Y >= 0 && px.X < _roiWidthPx && px.Y < _roiHeightPx;
    }
}

namespace GalriNor.Calibration.Plane
{
    public partial class PlaneMapper
    {
        private readonly Func<Point2D, Point2D?> _worldToImagePx;

        /// <summary>A plane mapper given by its world-to-full-image mapping (null outside the image).</summary>
        public PlaneMapper(Func<Point2D, Point2D?> worldToImagePx) { _worldToImagePx = worldToImagePx; }
    }
}

namespace GalriNor.Calibration.Stereo3D
{
    public partial class StereoCalibrationMapper
    {
        /// <summary>The measuring plane (world z = 0) mapped into the full image of the first camera.</summary>
        public PlaneMapper PlaneMapper0 => new PlaneMapper(w => PlaneToFullImagePx(w, true));

        /// <summary>The measuring plane (world z = 0) mapped into the full image of the second camera.</summary>
        public PlaneMapper PlaneMapper1 => new PlaneMapper(w => PlaneToFullImagePx(w, false));

        /// <summary>The measuring plane's coordinate system seen by the first or second camera's region of interest.</summary>
        public CoordinateSystemProvider GetCsProvider(bool firstCamera = true)
        {
            var roi = firstCamera ? _roi0 : _roi1;
            var size = (firstCamera ? Calibration.CameraModel0 : Calibration.CameraModel1).FullImageSizePx;
            int width = roi.Width > 0 ? roi.Width : size.Width, height = roi.Height > 0 ? roi.Height : size.Height;
            var center = RoiPxToPlane(new Point2D(width / 2.0, height / 2.0), firstCamera) ?? new Point2D(0, 0);
            return new CoordinateSystemProvider(center, w => WorldToImage(new Point3D(w.X, w.Y, 0), firstCamera), width, height, AveragePixelSize);
        }

        private Point2D? PlaneToFullImagePx(Point2D world, bool firstCamera)
        {
            var roi = firstCamera ? _roi0 : _roi1;
            var size = (firstCamera ? Calibration.CameraModel0 : Calibration.CameraModel1).FullImageSizePx;
            if (WorldToImage(new Point3D(world.X, world.Y, 0), firstCamera) is not { } roiPx)
                return null;
            var px = new Point2D(roiPx.X + roi.X, roiPx.Y + roi.Y);
            return px.X >= 0 && px.Y >= 0 && px.X <= size.Width && px.Y <= size.Height ? px : null;
        }

        /// <summary>Where the viewing ray of a region-of-interest pixel meets the measuring plane; null when it does not.</summary>
        private Point2D? RoiPxToPlane(Point2D roiPx, bool firstCamera)
        {
            var roi = firstCamera ? _roi0 : _roi1;
            var m = (firstCamera ? Calibration.CameraModel0 : Calibration.CameraModel1).Matrix;
            var d = new Vector3D((roiPx.X + roi.X - m.Cx) / m.Fx, (roiPx.Y + roi.Y - m.Cy) / m.Fy, 1);
            var o = new Vector3D(0, 0, 0);
            if (!firstCamera)
            {
                // Camera 1's centre and ray direction in camera 0's frame: X0 = R^T (X1 - t).
                var rt = Calibration.StereoPose.Mat3X3.Transpose();
                o = rt * (-Calibration.StereoPose.TVec3);
                d = rt * d;
            }
            // The plane world z = 0 in camera 0's frame: a point on it and its normal.
            var p0 = ToCamera0(new Point3D(0, 0, 0));
            var pz = ToCamera0(new Point3D(0, 0, 1));
            var n = new Vector3D(pz.X - p0.X, pz.Y - p0.Y, pz.Z - p0.Z);
            double den = n.Dot(d);
            if (Math.Abs(den) < 1e-12)
                return null;
            double t = n.Dot(new Vector3D(p0.X - o.X, p0.Y - o.Y, p0.Z - o.Z)) / den;
            if (t <= 0)
                return null;
            var world = FromCamera0(new Point3D(o.X + d.X * t, o.Y + d.Y * t, o.Z + d.Z * t));
            return new Point2D(world.X, world.Y);
        }
    }
}
