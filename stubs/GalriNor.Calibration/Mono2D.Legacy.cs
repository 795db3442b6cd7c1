// Stand-in for GalriNor.Calibration, which no registry here serves: the older plane calibration forms - hand-given coordinate systems (pixel size and X axis, or a rectangle of known size) computed for one camera, a free camera layout of cameras sharing one world, and a coordinate system detected from the calibration grid in one image.
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Plane2D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;

namespace GalriNor.Calibration.CoordinateSystem.Manual
{
    /// <summary>A coordinate system given by a pixel size and the image line of its X axis (origin at the line start, Y axis 90° clockwise in the image).</summary>
    public class SimilarityCoordSystemInfo
    {
        public SimilarityCoordSystemInfo(double pixelSize, Line2D xAxis0Px) { PixelSize = pixelSize; XAxis0Px = xAxis0Px; }
        public double PixelSize { get; }
        public Line2D XAxis0Px { get; }

        public MonoCoordinates Compute(string unitName, CameraModel cameraModel)
        {
            var p0 = XAxis0Px.Pt0;
            double len = Math.Sqrt(Math.Pow(XAxis0Px.Pt1.X - p0.X, 2) + Math.Pow(XAxis0Px.Pt1.Y - p0.Y, 2));
            if (!(len > 0)) throw new ArgumentException("The X axis must have a length.");
            double ux = (XAxis0Px.Pt1.X - p0.X) / len, uy = (XAxis0Px.Pt1.Y - p0.Y) / len;
            var img = new[] { p0, new Point2D(p0.X + ux, p0.Y + uy), new Point2D(p0.X - uy, p0.Y + ux) };
            var world = new[] { new Point2D(0, 0), new Point2D(PixelSize, 0), new Point2D(0, PixelSize) };
            return ManualCoordinates.Fit(img, world, unitName, cameraModel);
        }
    }

    /// <summary>Image corners of a world rectangle: its origin, the ends of its X and Y sides and the opposite corner.</summary>
    public class PerspectiveCoordinatesPx
    {
        public Point2D OriginPx { get; set; }
        public Point2D XAxisPx { get; set; }
        public Point2D YAxisPx { get; set; }
        public Point2D XyAxisPx { get; set; }
    }

    /// <summary>A coordinate system given by the image corners of a rectangle of known width and height (least-squares plane fit of the corners).</summary>
    public class PerspectiveCoordSystemInfo
    {
        public PerspectiveCoordSystemInfo(PerspectiveCoordinatesPx coordinates, double width, double height) { Coordinates = coordinates; Width = width; Height = height; }
        public PerspectiveCoordinatesPx Coordinates { get; }
        public double Width { get; }
        public double Height { get; }

        public MonoCoordinates Compute(string unitName, CameraModel cameraModel)
        {
            var c = Coordinates;
            var img = new[] { c.OriginPx, c.XAxisPx, c.YAxisPx, c.XyAxisPx };
            var world = new[] { new Point2D(0, 0), new Point2D(Width, 0), new Point2D(0, Height), new Point2D(Width, Height) };
            return ManualCoordinates.Fit(img, world, unitName, cameraModel);
        }
    }

    internal static class ManualCoordinates
    {
        /// <summary>The plane fit; the working distance is the focal length times the pixel size when a model is given.</summary>
        public static MonoCoordinates Fit(IReadOnlyList<Point2D> img, IReadOnlyList<Point2D> world, string unitName, CameraModel cameraModel)
        {
            var cs = PlaneFit.Affine(img, world, unitName);
            if (cameraModel != null)
                cs.CsPose.WorkingDistance = cameraModel.Matrix.Fx * Math.Sqrt(Math.Abs(cs.A * cs.E - cs.B * cs.D));
            return cs;
        }
    }
}

namespace GalriNor.Calibration.Common.CameraLayout
{
    public partial class FreeformCameraLayout
    {
        /// <summary>A layout of cameras sharing one world.</summary>
        public FreeformCameraLayout() : this(false) { }
    }
}

namespace GalriNor.Calibration.Mono2D
{
    /// <summary>Outcome of a coordinate-system detection: the coordinate system and grid are null unless the detection is Ok.</summary>
    public class CoordinateSystemDetectionResult
    {
        public CoordinateSystemDetectionResult(MarkerDetectionResult detectionResult, MonoCoordinates coordinateSystem, CalibrationGridPoints gridPoints)
        {
            DetectionResult = detectionResult;
            CoordinateSystem = coordinateSystem;
            GridPoints = gridPoints;
        }

        public MarkerDetectionResult DetectionResult { get; }
        public MonoCoordinates CoordinateSystem { get; }
        public CalibrationGridPoints GridPoints { get; }
        public double? ProjectionErrorPx => CoordinateSystem?.ProjectionErrorPx;
    }

    public static partial class MonoCoordinateSystemDetector
    {
        /// <summary>
        /// Finds the calibration grid in the image and fits the plane coordinate system to it: grid
        /// position (i, j) lies at (i, j) times the grid unit distance.
        /// </summary>
        public static CoordinateSystemDetectionResult DetectFromImage(CameraModel cameraModel, CalibrationGridInfo gridInfo, ImageB image)
        {
            var result = new CircleGridPointFinder(gridInfo).TryFindPoints(image, out var points);
            if (result != MarkerDetectionResult.Ok)
                return new CoordinateSystemDetectionResult(result, null, null);
            var world = points.GridPositions.Select(p => new Point2D(p.X * gridInfo.GridUnitDistance, p.Y * gridInfo.GridUnitDistance)).ToArray();
            var cs = CoordinateSystem.Manual.ManualCoordinates.Fit(points.ImagePointsPx, world, gridInfo.UnitName, cameraModel);
            cs.GridPoints = points;
            return new CoordinateSystemDetectionResult(result, cs, points);
        }
    }
}
