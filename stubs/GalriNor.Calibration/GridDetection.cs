// Stand-in for GalriNor.Calibration, which no registry here serves: the points of a detected calibration grid (image positions and grid positions), their roles and convex hull.
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace GalriNor.Calibration.GridDetection
{
    public enum CalibrationGridPointType
    {
        RegularPoint,
        OriginPoint,
        GridXAxisPoint,
        GridYAxisPoint
    }

    public class CalibrationGridPointInfo
    {
        public CalibrationGridPointInfo(Point2D imagePositionPx, Point2I gridPosition, CalibrationGridPointType pointType)
        {
            ImagePositionPx = imagePositionPx;
            GridPosition = gridPosition;
            PointType = pointType;
        }

        public Point2D ImagePositionPx { get; }
        public Point2I GridPosition { get; }
        public CalibrationGridPointType PointType { get; }
    }

    /// <summary>Detected grid: image point i lies at grid position i; the grid origin is (0,0), its axes run through (1,0) and (0,1).</summary>
    public partial class CalibrationGridPoints
    {
        public CalibrationGridPoints(IReadOnlyList<Point2D> imagePointsPx, IReadOnlyList<Point2I> gridPositions)
        {
            if (imagePointsPx.Count != gridPositions.Count) throw new ArgumentException("Each image point needs its grid position.");
            ImagePointsPx = imagePointsPx;
            GridPositions = gridPositions;
        }

        public IReadOnlyList<Point2D> ImagePointsPx { get; }
        public IReadOnlyList<Point2I> GridPositions { get; }

        public IEnumerable<CalibrationGridPointInfo> ConvertToPointInfos() =>
            ImagePointsPx.Select((p, i) => new CalibrationGridPointInfo(p, GridPositions[i], TypeOf(GridPositions[i])));

        /// <summary>Image direction of the grid's X axis (origin to (1,0)); Unknown when either point is missing.</summary>
        public VectorOrientation GetXAxisOrientation()
        {
            var infos = ConvertToPointInfos().ToList();
            var origin = infos.FirstOrDefault(i => i.PointType == CalibrationGridPointType.OriginPoint);
            var x = infos.FirstOrDefault(i => i.PointType == CalibrationGridPointType.GridXAxisPoint);
            if (origin == null || x == null) return VectorOrientation.Unknown;
            double dx = x.ImagePositionPx.X - origin.ImagePositionPx.X, dy = x.ImagePositionPx.Y - origin.ImagePositionPx.Y;
            if (Math.Abs(dx) >= Math.Abs(dy)) return dx >= 0 ? VectorOrientation.Right : VectorOrientation.Left;
            return dy >= 0 ? VectorOrientation.Up : VectorOrientation.Down;
        }

        /// <summary>Convex hull (counter-clockwise, monotone chain) of the points and its area in px².</summary>
        public static Tuple<IReadOnlyList<Point2D>, double> ComputeConvexHullAndAreaPx(IReadOnlyList<Point2D> points)
        {
            var pts = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (pts.Count < 3) return Tuple.Create<IReadOnlyList<Point2D>, double>(pts, 0);
            static double Cross(Point2D o, Point2D a, Point2D b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var hull = new List<Point2D>();
            foreach (var pass in new[] { pts, Enumerable.Reverse(pts).ToList() })
            {
                int start = hull.Count;
                foreach (var p in pass)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            double area = 0;
            for (int i = 0; i < hull.Count; i++)
            {
                var a = hull[i]; var b = hull[(i + 1) % hull.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return Tuple.Create<IReadOnlyList<Point2D>, double>(hull, Math.Abs(area) / 2);
        }

        private static CalibrationGridPointType TypeOf(Point2I p) =>
            p.X == 0 && p.Y == 0 ? CalibrationGridPointType.OriginPoint
            : p.X == 1 && p.Y == 0 ? CalibrationGridPointType.GridXAxisPoint
            : p.X == 0 && p.Y == 1 ? CalibrationGridPointType.GridYAxisPoint
            : CalibrationGridPointType.RegularPoint;
    }
}
