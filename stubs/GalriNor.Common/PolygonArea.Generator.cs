// Stand-in for GalriNor.Common, which no registry here serves: the Delaunay triangulation of scattered points, handed on to OpenCvSharp's Subdiv2D.
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using OpenCvSharp;

namespace GalriNor.Common.PolygonArea
{
    public static class PolygonAreaGenerator
    {
        /// <summary>
        /// Delaunay triangles of the boundary points followed by the inner points; triangle indices index
        /// that joined list, and each triangle is counter-clockwise in image coordinates.
        /// </summary>
        public static PlaneIndexedTriangle[] TriangulatePoints(IReadOnlyList<Point2D> boundaryPoints, IReadOnlyList<Point2D> innerPoints)
        {
            var points = boundaryPoints.Concat(innerPoints).ToArray();
            if (points.Length < 3)
                return Array.Empty<PlaneIndexedTriangle>();
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            double size = Math.Max(points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY) + 2;
            using var subdiv = new Subdiv2D(new Rect((int)Math.Floor(minX) - 1, (int)Math.Floor(minY) - 1, (int)Math.Ceiling(size) + 2, (int)Math.Ceiling(size) + 2));
            var index = new Dictionary<(float, float), int>();
            for (int i = 0; i < points.Length; i++)
            {
                var p = new Point2f((float)points[i].X, (float)points[i].Y);
                if (index.TryAdd((p.X, p.Y), i))
                    subdiv.Insert(p);
            }
            var triangles = new List<PlaneIndexedTriangle>();
            foreach (var t in subdiv.GetTriangleList())
            {
                // Triangles touching the outer helper vertices are not in the index and are dropped.
                if (!index.TryGetValue((t.Item0, t.Item1), out int a) || !index.TryGetValue((t.Item2, t.Item3), out int b)
                    || !index.TryGetValue((t.Item4, t.Item5), out int c))
                    continue;
                double cross = (points[b].X - points[a].X) * (points[c].Y - points[a].Y) - (points[b].Y - points[a].Y) * (points[c].X - points[a].X);
                if (cross != 0)
                    triangles.Add(cross > 0 ? new PlaneIndexedTriangle(a, b, c) : new PlaneIndexedTriangle(a, c, b));
            }
            return triangles.ToArray();
        }
    }
}
