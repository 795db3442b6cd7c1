// Stand-in for GalriNor.Common, which no registry here serves: polygon area triangulation in the XY plane; the outer polygon is cut into triangles by ear clipping, and a grid of about the asked point count fills the area.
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
