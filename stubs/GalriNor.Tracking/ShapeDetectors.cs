// Stand-in for GalriNor.Tracking, which no registry here serves: finds round blobs (circles) by thresholding at the mean grey level, and edges as the first strong grey-level step along a line.
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;

namespace GalriNor.Tracking.ShapeDetectors
{
    public class CircleShape
    {
        public CircleShape(Point2D centerPx, double radiusPx) { CenterPx = centerPx; RadiusPx = radiusPx; }
        public Point2D CenterPx { get; }
        public double RadiusPx { get; }
    }

    public class CircleShapeDetectorOptions
    {
        public int MinRepeatability { get; set; } = 1;
        public double MinCircleRadiusPx { get; set; }
        public double MaxCircleRadiusPx { get; set; } = double.MaxValue;
        public double CircleTolerancePx { get; set; } = 1;
    }

    /// <summary>
    /// Splits the image at its mean grey level and reports each connected region of the minority
    /// side whose area-equivalent radius is in range and whose extent matches that radius within
    /// the tolerance.
    /// </summary>
    public class CircleShapeDetector
    {
        private readonly CircleShapeDetectorOptions _options;

        public CircleShapeDetector(CircleShapeDetectorOptions options) { _options = options; }

        public List<CircleShape> Detect(IGridView<byte> grid)
        {
            int w = grid.Width, h = grid.Height;
            double mean = 0;
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) mean += grid[x, y];
            mean /= Math.Max(1, w * h);
            int above = 0;
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) if (grid[x, y] > mean) above++;
            bool brightBlobs = above < w * h / 2;
            var seen = new bool[w, h];
            var result = new List<CircleShape>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (seen[x, y] || (grid[x, y] > mean) != brightBlobs) continue;
                    var pixels = Fill(grid, seen, x, y, mean, brightBlobs);
                    double cx = pixels.Average(p => p.x), cy = pixels.Average(p => p.y);
                    double r = Math.Sqrt(pixels.Count / Math.PI);
                    double extent = pixels.Max(p => Math.Sqrt((p.x - cx) * (p.x - cx) + (p.y - cy) * (p.y - cy)));
                    if (r >= _options.MinCircleRadiusPx && r <= _options.MaxCircleRadiusPx && Math.Abs(extent - r) <= _options.CircleTolerancePx + 1)
                        result.Add(new CircleShape(new Point2D(cx, cy), r));
                }
            return result;
        }

        private static List<(int x, int y)> Fill(IGridView<byte> grid, bool[,] seen, int x0, int y0, double mean, bool bright)
        {
            var list = new List<(int, int)>();
            var stack = new Stack<(int x, int y)>();
            stack.Push((x0, y0));
            seen[x0, y0] = true;
            while (stack.Count > 0)
            {
                var (x, y) = stack.Pop();
                list.Add((x, y));
                foreach (var (nx, ny) in new[] { (x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1) })
                {
                    if (nx < 0 || ny < 0 || nx >= grid.Width || ny >= grid.Height || seen[nx, ny] || (grid[nx, ny] > mean) != bright) continue;
                    seen[nx, ny] = true;
                    stack.Push((nx, ny));
                }
            }
            return list;
        }
    }

    public class EdgeDetectorOptions
    {
        /// <summary>Smallest grey-level step between neighbouring samples that counts as an edge.</summary>
        public short MinGradientForEdge { get; set; } = 20;
    }

    public static class EdgeDetector
    {
        /// <summary>First point from line.Pt0 towards line.Pt1 where the grey level steps by at least the minimum gradient; null when none.</summary>
        public static Point2D? Detect(EdgeDetectorOptions options, IGridView<byte> image, Line2D line)
        {
            double dx = line.Pt1.X - line.Pt0.X, dy = line.Pt1.Y - line.Pt0.Y;
            int steps = (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy));
            int? prev = null;
            for (int i = 0; i <= steps; i++)
            {
                double t = steps == 0 ? 0 : (double)i / steps;
                int x = (int)Math.Round(line.Pt0.X + dx * t), y = (int)Math.Round(line.Pt0.Y + dy * t);
                if (x < 0 || y < 0 || x >= image.Width || y >= image.Height) return null;
                int v = image[x, y];
                if (prev is { } p && Math.Abs(v - p) >= options.MinGradientForEdge)
                    return new Point2D(line.Pt0.X + dx * (i - 0.5) / steps, line.Pt0.Y + dy * (i - 0.5) / steps);
                prev = v;
            }
            return null;
        }
    }

    public static class SurfaceLinePlacer
    {
        /// <summary>
        /// Stretches the line about its middle to the world distance and drops both ends onto the
        /// surface seen by the mapper (world -> image -> world), repeating until the length is within
        /// the minimal step; returns the iterations used (0 when the ends cannot be mapped).
        /// </summary>
        public static int PlaceLineWithMapper(IDisplayCoordinatesMapper mapper, ref Line3D line, double worldDistance, double minStepSize, int maxIterations)
        {
            for (int i = 1; i <= maxIterations; i++)
            {
                var mid = new Point3D((line.Pt0.X + line.Pt1.X) / 2, (line.Pt0.Y + line.Pt1.Y) / 2, (line.Pt0.Z + line.Pt1.Z) / 2);
                double len = line.Length;
                if (len == 0) return 0;
                double f = worldDistance / len;
                var p0 = new Point3D(mid.X + (line.Pt0.X - mid.X) * f, mid.Y + (line.Pt0.Y - mid.Y) * f, mid.Z + (line.Pt0.Z - mid.Z) * f);
                var p1 = new Point3D(mid.X + (line.Pt1.X - mid.X) * f, mid.Y + (line.Pt1.Y - mid.Y) * f, mid.Z + (line.Pt1.Z - mid.Z) * f);
                var s0 = mapper.WorldToSingleImage(p0) is { } c0 ? mapper.SingleImageToWorld(c0)?.wPt : null;
                var s1 = mapper.WorldToSingleImage(p1) is { } c1 ? mapper.SingleImageToWorld(c1)?.wPt : null;
                if (s0 == null || s1 == null) return 0;
                line = new Line3D(s0.Value, s1.Value);
                if (Math.Abs(line.Length - worldDistance) <= minStepSize) return i;
            }
            return maxIterations;
        }
    }
}
