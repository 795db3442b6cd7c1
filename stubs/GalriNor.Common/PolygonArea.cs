// Stand-in for GalriNor.Common, which no registry here serves: polygon area work in the XY plane (ear-clipping and grid triangulation, area, inward offset) and the projection of nearly planar points onto their best-fit plane.
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;

namespace GalriNor.Common.PolygonArea
{
    public class PolygonTriangulationProvider : IPolygonTriangulationProvider
    {
        /// <summary>Kept for callers; the points are always taken in their XY plane here.</summary>
        public bool RotateToMostSignificantXyPlane { get; set; }

        /// <summary>A square grid inside the polygon and out of the holes, two triangles per cell whose corners are all inside.</summary>
        public PolygonAreaResults Triangulate(int approxPointCount, IReadOnlyList<Point3D> polygonPoints, IReadOnlyCollection<IReadOnlyCollection<Point3D>> holePoints, PolygonAreaParameters pars)
        {
            double minX = polygonPoints.Min(p => p.X), maxX = polygonPoints.Max(p => p.X), minY = polygonPoints.Min(p => p.Y), maxY = polygonPoints.Max(p => p.Y), z = polygonPoints[0].Z;
            double step = Math.Sqrt(Math.Max(1e-12, (maxX - minX) * (maxY - minY) / Math.Max(1, approxPointCount)));
            int nx = (int)((maxX - minX) / step) + 1, ny = (int)((maxY - minY) / step) + 1;
            var index = new int[nx, ny];
            var points = new List<Point3D>();
            for (int j = 0; j < ny; j++)
                for (int i = 0; i < nx; i++)
                {
                    var p = new Point3D(minX + i * step, minY + j * step, z);
                    index[i, j] = Inside(polygonPoints, holePoints, p) ? points.Count : -1;
                    if (index[i, j] >= 0) points.Add(p);
                }
            var triangles = new List<PlaneIndexedTriangle>();
            for (int j = 0; j + 1 < ny; j++)
                for (int i = 0; i + 1 < nx; i++)
                {
                    int a = index[i, j], b = index[i + 1, j], c = index[i + 1, j + 1], d = index[i, j + 1];
                    if (a < 0 || b < 0 || c < 0 || d < 0) continue;
                    triangles.Add(new PlaneIndexedTriangle(a, b, c));
                    triangles.Add(new PlaneIndexedTriangle(a, c, d));
                }
            return new PolygonAreaResults(points, triangles, new PolygonAreaInfo { MinTriangleAngleDegrees = 45, MaxTriangleAngleDegrees = 90, MinTriangleArea = step * step / 2, MaxTriangleArea = step * step / 2, LargestAspectRation = Math.Sqrt(2) });
        }

        /// <summary>The outer polygon's vertices cut into triangles by ear clipping, followed by the mesh points inside the area (which join no triangle).</summary>
        public PolygonAreaResults Triangulate(IReadOnlyCollection<Point3D> polygonPoints, IReadOnlyCollection<IReadOnlyCollection<Point3D>> holePoints, IReadOnlyCollection<Point3D> meshPoints)
        {
            var outer = polygonPoints.ToList();
            if (outer.Count > 1 && outer[0].Equals(outer[^1])) outer.RemoveAt(outer.Count - 1);
            var triangles = EarClip(outer);
            var points = outer.Concat(meshPoints.Where(p => Inside(outer, holePoints, p))).ToList();
            return new PolygonAreaResults(points, triangles, new PolygonAreaInfo());
        }

        private static List<PlaneIndexedTriangle> EarClip(IReadOnlyList<Point3D> poly)
        {
            var left = Enumerable.Range(0, poly.Count).ToList();
            double area = 0;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) area += (poly[j].X - poly[i].X) * (poly[j].Y + poly[i].Y);
            if (area < 0) left.Reverse(); // clip counter-clockwise
            var result = new List<PlaneIndexedTriangle>();
            while (left.Count > 3)
            {
                int ear = -1;
                for (int k = 0; k < left.Count && ear < 0; k++)
                {
                    int a = left[(k + left.Count - 1) % left.Count], b = left[k], c = left[(k + 1) % left.Count];
                    if (Cross(poly[a], poly[b], poly[c]) <= 0) continue;
                    if (!left.Any(o => o != a && o != b && o != c && InTriangle(poly[o], poly[a], poly[b], poly[c]))) ear = k;
                }
                if (ear < 0) break; // degenerate outline: what is left stays untriangulated
                result.Add(new PlaneIndexedTriangle(left[(ear + left.Count - 1) % left.Count], left[ear], left[(ear + 1) % left.Count]));
                left.RemoveAt(ear);
            }
            if (left.Count == 3) result.Add(new PlaneIndexedTriangle(left[0], left[1], left[2]));
            return result;
        }

        private static double Cross(Point3D a, Point3D b, Point3D c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        private static bool InTriangle(Point3D p, Point3D a, Point3D b, Point3D c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;

        private static bool Inside(IReadOnlyCollection<Point3D> region, IReadOnlyCollection<IReadOnlyCollection<Point3D>> holes, Point3D p) =>
            InPolygon(region.ToList(), p) && !(holes ?? Array.Empty<IReadOnlyCollection<Point3D>>()).Any(h => h != null && InPolygon(h.ToList(), p));

        private static bool InPolygon(IReadOnlyList<Point3D> poly, Point3D p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }
    }
}

namespace GalriNor.Common.PolygonArea
{
    public static class PolygonHelper
    {
        /// <summary>Area of the polygon in the XY plane, whatever its winding.</summary>
        public static double ComputePolygonArea(IReadOnlyList<Point3D> polygon)
        {
            double area = 0;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
                area += (polygon[j].X + polygon[i].X) * (polygon[j].Y - polygon[i].Y);
            return Math.Abs(area) / 2;
        }

        /// <summary>
        /// The polygon moved inward by the distance: each vertex goes toward the centroid so that the
        /// nearest edge comes the distance closer. Empty when the polygon would vanish.
        /// </summary>
        public static List<List<Point3D>> DeflatePolygon(IReadOnlyList<Point3D> polygon, double distance)
        {
            if (polygon.Count < 3) return new List<List<Point3D>>();
            double cx = polygon.Average(p => p.X), cy = polygon.Average(p => p.Y);
            double inradius = double.MaxValue;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                double ex = polygon[i].X - polygon[j].X, ey = polygon[i].Y - polygon[j].Y, len = Math.Sqrt(ex * ex + ey * ey);
                if (len > 0) inradius = Math.Min(inradius, Math.Abs((cx - polygon[j].X) * ey - (cy - polygon[j].Y) * ex) / len);
            }
            if (inradius <= distance || inradius == double.MaxValue) return new List<List<Point3D>>();
            double scale = (inradius - distance) / inradius;
            return new List<List<Point3D>> { polygon.Select(p => new Point3D(cx + (p.X - cx) * scale, cy + (p.Y - cy) * scale, p.Z)).ToList() };
        }
    }
}

namespace GalriNor.Common.LinearAlgebra
{
    public interface IPointFlattener : IDisposable
    {
        /// <summary>The points in the flattening plane's own 2D frame.</summary>
        Point2D[] ProjectAndStripZ(IReadOnlyList<Point3D> points);
    }

    /// <summary>Projects onto the plane through the centroid spanned by the two main directions of the points.</summary>
    public sealed class DirectionalPcaPointFlattener : IPointFlattener
    {
        private readonly double[] _centroid = new double[3];
        private readonly double[] _u, _v;

        public DirectionalPcaPointFlattener(IReadOnlyList<Point3D> points)
        {
            var pts = points.Select(p => new[] { p.X, p.Y, p.Z }).ToList();
            for (int k = 0; k < 3; k++) _centroid[k] = pts.Count == 0 ? 0 : pts.Average(p => p[k]);
            var cov = new double[3, 3];
            foreach (var p in pts)
                for (int a = 0; a < 3; a++)
                    for (int b = 0; b < 3; b++)
                        cov[a, b] += (p[a] - _centroid[a]) * (p[b] - _centroid[b]);
            _u = MainDirection(cov, new[] { 1.0, 0, 0 });
            for (int a = 0; a < 3; a++)
                for (int b = 0; b < 3; b++)
                    cov[a, b] -= Dot(_u, MulVec(cov, _u)) * _u[a] * _u[b];
            _v = MainDirection(cov, new[] { 0, 1.0, 0 });
            // Keep v exactly perpendicular to u.
            var d = Dot(_u, _v);
            _v = Normalize(new[] { _v[0] - d * _u[0], _v[1] - d * _u[1], _v[2] - d * _u[2] }, new[] { -_u[1], _u[0], 0 });
        }

        public Point2D[] ProjectAndStripZ(IReadOnlyList<Point3D> points) =>
            points.Select(p => new[] { p.X - _centroid[0], p.Y - _centroid[1], p.Z - _centroid[2] })
                .Select(d => new Point2D(Dot(d, _u), Dot(d, _v))).ToArray();

        public void Dispose() { }

        private static double[] MainDirection(double[,] m, double[] start)
        {
            var x = start;
            for (int i = 0; i < 100; i++) x = Normalize(MulVec(m, x), x);
            return x;
        }

        private static double[] MulVec(double[,] m, double[] x) =>
            new[] { m[0, 0] * x[0] + m[0, 1] * x[1] + m[0, 2] * x[2], m[1, 0] * x[0] + m[1, 1] * x[1] + m[1, 2] * x[2], m[2, 0] * x[0] + m[2, 1] * x[1] + m[2, 2] * x[2] };

        private static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        private static double[] Normalize(double[] x, double[] fallback)
        {
            var n = Math.Sqrt(Dot(x, x));
            return n < 1e-12 ? fallback : new[] { x[0] / n, x[1] / n, x[2] / n };
        }
    }
}

