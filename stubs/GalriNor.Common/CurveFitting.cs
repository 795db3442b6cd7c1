// Stand-in for GalriNor.Common, which no registry here serves: a smooth curve through 3D points (Catmull-Rom segments, parameter t = point index) and exact polynomial fits.
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Common.CurveFitting
{
    public enum InterpolatingCurveType { Linear, Parabolas, Natural }

    /// <summary>Curve through all points in order; t runs from 0 at the first point to Count-1 at the last.</summary>
    public class InterpolatingCurve3D
    {
        private readonly Point3D[] _pts;

        private InterpolatingCurve3D(Point3D[] pts) { _pts = pts; }

        /// <summary>Null when a point is missing or fewer than two are given.</summary>
        public static InterpolatingCurve3D TryCreate(InterpolatingCurveType type, IReadOnlyList<Point3D?> points)
        {
            if (points == null || points.Count < 2 || points.Any(p => p == null)) return null;
            return new InterpolatingCurve3D(points.Select(p => p.Value).ToArray());
        }

        /// <summary>Sum of the straight segments; null when a point is missing.</summary>
        public static double? TryGetSegmentsLength(IReadOnlyList<Point3D?> points)
        {
            if (points == null || points.Count < 2 || points.Any(p => p == null)) return null;
            double sum = 0;
            for (int i = 1; i < points.Count; i++) sum += points[i].Value.DistanceTo(points[i - 1].Value);
            return sum;
        }

        public Point3D Eval(double t)
        {
            var (p0, p1, p2, p3, u) = Segment(t);
            double u2 = u * u, u3 = u2 * u;
            return Combine(p0, p1, p2, p3, -0.5 * u3 + u2 - 0.5 * u, 1.5 * u3 - 2.5 * u2 + 1, -1.5 * u3 + 2 * u2 + 0.5 * u, 0.5 * u3 - 0.5 * u2);
        }

        public Vector3D Differentiate(double t)
        {
            var (p0, p1, p2, p3, u) = Segment(t);
            double u2 = u * u;
            return (Vector3D)Combine(p0, p1, p2, p3, -1.5 * u2 + 2 * u - 0.5, 4.5 * u2 - 5 * u, -4.5 * u2 + 4 * u + 0.5, 1.5 * u2 - u);
        }

        public Vector3D Differentiate2(double t)
        {
            var (p0, p1, p2, p3, u) = Segment(t);
            return (Vector3D)Combine(p0, p1, p2, p3, -3 * u + 2, 9 * u - 5, -9 * u + 4, 3 * u - 1);
        }

        /// <summary>Length along the curve, refined until it changes by less than the tolerance.</summary>
        public double GetArcLength(double tolerance)
        {
            double prev = double.MaxValue, len = 0;
            for (int n = 8; n <= 1 << 16; n *= 2)
            {
                len = 0;
                double tMax = _pts.Length - 1;
                var last = Eval(0);
                for (int i = 1; i <= n; i++) { var p = Eval(tMax * i / n); len += p.DistanceTo(last); last = p; }
                if (Math.Abs(len - prev) < tolerance) break;
                prev = len;
            }
            return len;
        }

        /// <summary>Parameter of the curve point farthest from the line (golden-section search per segment).</summary>
        public double? TryGetMaxDistantPointT(Line3D line, double tolerance, int maxIterations)
        {
            double bestT = 0, best = -1;
            for (int s = 0; s < _pts.Length - 1; s++)
            {
                double a = s, b = s + 1;
                const double g = 0.6180339887498949;
                for (int it = 0; it < maxIterations && b - a > tolerance; it++)
                {
                    double c = b - g * (b - a), d = a + g * (b - a);
                    if (line.GetDistanceToPoint(Eval(c)) > line.GetDistanceToPoint(Eval(d))) b = d; else a = c;
                }
                double t = (a + b) / 2, dist = line.GetDistanceToPoint(Eval(t));
                if (dist > best) { best = dist; bestT = t; }
            }
            return best < 0 ? null : bestT;
        }

        private (Point3D, Point3D, Point3D, Point3D, double) Segment(double t)
        {
            int n = _pts.Length;
            int i = Math.Clamp((int)Math.Floor(t), 0, n - 2);
            double u = t - i;
            Point3D p1 = _pts[i], p2 = _pts[i + 1];
            Point3D p0 = i > 0 ? _pts[i - 1] : p1 + (p1 - p2);
            Point3D p3 = i + 2 < n ? _pts[i + 2] : p2 + (p2 - p1);
            return (p0, p1, p2, p3, u);
        }

        private static Point3D Combine(Point3D a, Point3D b, Point3D c, Point3D d, double wa, double wb, double wc, double wd) =>
            new Point3D(a.X * wa + b.X * wb + c.X * wc + d.X * wd, a.Y * wa + b.Y * wb + c.Y * wc + d.Y * wd, a.Z * wa + b.Z * wb + c.Z * wc + d.Z * wd);
    }
}
