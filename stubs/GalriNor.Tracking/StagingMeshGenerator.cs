// Stand-in for GalriNor.Tracking, which no registry here serves: the speckle-area mesh generator - grid points whose template window has enough grey-level entropy, their Delaunay mesh (OpenCvSharp Subdiv2D) cut into distance clusters, and the outline polygons of the triangles.
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;

namespace GalriNor.Tracking.ShapeDetectors
{
    public class StagingMeshGenerator
    {
        /// <summary>Spacing of the detected points and side of their template window, in pixels.</summary>
        public int TemplateSide { get; set; }

        /// <summary>Least grey-level entropy (bits) of a template window for its point to be kept.</summary>
        public double MinTemplateQuality { get; set; }

        /// <summary>Points at most this factor times the template side apart belong to one cluster.</summary>
        public double MinClusterDistanceFactor { get; set; }

        /// <summary>Triangles whose circumradius exceeds this factor times the template side are dropped.</summary>
        public double MaxTriangleRadiusFactor { get; set; }

        /// <summary>Whether <see cref="CreateNonConvexPolygons"/> joins all outlines into one polygon.</summary>
        public bool JoinPolygons { get; set; }

        /// <summary>The centres of the template windows, laid edge to edge, whose grey-level entropy reaches the quality.</summary>
        public Point2D[] DetectQualityPoints(ImageB image)
        {
            int side = Math.Max(2, TemplateSide);
            var points = new List<Point2D>();
            var histogram = new int[256];
            for (int y0 = 0; y0 + side <= image.Height; y0 += side)
                for (int x0 = 0; x0 + side <= image.Width; x0 += side)
                {
                    Array.Clear(histogram);
                    for (int y = y0; y < y0 + side; y++)
                        for (int x = x0; x < x0 + side; x++)
                            histogram[image[x, y]]++;
                    double entropy = 0, n = side * side;
                    foreach (var count in histogram)
                        if (count > 0) entropy -= count / n * Math.Log2(count / n);
                    if (entropy >= MinTemplateQuality) points.Add(new Point2D(x0 + (side - 1) / 2.0, y0 + (side - 1) / 2.0));
                }
            return points.ToArray();
        }

        /// <summary>
        /// The Delaunay triangles whose corners lie in one cluster (points linked by Delaunay edges no
        /// longer than the cluster distance) and whose circumradius is within the limit.
        /// </summary>
        public NonConvexTriangleMesh CreateNonConvexTriangleMesh(IReadOnlyList<Point2D> points, bool onlyLargestCluster = false)
        {
            double linkDistance = MinClusterDistanceFactor * TemplateSide, maxRadius = MaxTriangleRadiusFactor * TemplateSide;
            var parent = Enumerable.Range(0, points.Count).ToArray();
            int Root(int i) => parent[i] == i ? i : parent[i] = Root(parent[i]);
            var delaunay = GalriNor.Common.PolygonArea.PolygonAreaGenerator.TriangulatePoints(points, Array.Empty<Point2D>());
            foreach (var t in delaunay)
                foreach (var (a, b) in new[] { (t.IdxA, t.IdxB), (t.IdxB, t.IdxC), (t.IdxC, t.IdxA) })
                    if (points[a].DistanceTo(points[b]) <= linkDistance) parent[Root(a)] = Root(b);
            var triangles = delaunay.Where(t => Root(t.IdxA) == Root(t.IdxB) && Root(t.IdxB) == Root(t.IdxC)
                && Circumradius(points[t.IdxA], points[t.IdxB], points[t.IdxC]) <= maxRadius).ToList();
            if (onlyLargestCluster && triangles.Count > 0)
                triangles = triangles.GroupBy(t => Root(t.IdxA)).OrderByDescending(g => g.Count()).First().ToList();
            return new NonConvexTriangleMesh(triangles);
        }

        /// <summary>
        /// The outline of each group of triangles that share corners (its longest boundary loop), or,
        /// with <see cref="JoinPolygons"/>, all outlines joined into one by bridges between their nearest corners.
        /// </summary>
        public List<NonConvexPolygon> CreateNonConvexPolygons(IReadOnlyList<PlaneIndexedTriangle> triangles, IReadOnlyList<Point2D> points)
        {
            var parent = Enumerable.Range(0, points.Count).ToArray();
            int Root(int i) => parent[i] == i ? i : parent[i] = Root(parent[i]);
            var edges = triangles.SelectMany(t => new[] { (t.IdxA, t.IdxB), (t.IdxB, t.IdxC), (t.IdxC, t.IdxA) }).ToList();
            foreach (var (a, b) in edges) parent[Root(a)] = Root(b);
            // Edges that no neighbour triangle runs the other way form the boundary, all turning the same way.
            var directed = new HashSet<(int, int)>(edges);
            var next = edges.Where(e => !directed.Contains((e.Item2, e.Item1))).GroupBy(e => e.Item1).ToDictionary(g => g.Key, g => new Stack<int>(g.Select(e => e.Item2)));
            var outlines = new Dictionary<int, NonConvexPolygon>();
            foreach (var start in next.Keys.ToList())
                while (next[start].Count > 0)
                {
                    var loop = new List<int> { start };
                    for (int v = next[start].Pop(); v != start; v = next[v].Pop()) loop.Add(v);
                    var polygon = new NonConvexPolygon(loop, points);
                    if (!outlines.TryGetValue(Root(start), out var known) || known.Area < polygon.Area) outlines[Root(start)] = polygon;
                }
            var result = outlines.Values.OrderByDescending(p => p.Area).ToList();
            if (!JoinPolygons || result.Count < 2) return result;
            var joined = new List<int>(result[0].Indices);
            foreach (var other in result.Skip(1))
            {
                var (i, j) = (from a in Enumerable.Range(0, joined.Count) from b in Enumerable.Range(0, other.Indices.Count)
                              orderby points[joined[a]].SquaredDistanceTo(points[other.Indices[b]]) select (a, b)).First();
                var bridge = other.Indices.Skip(j).Concat(other.Indices.Take(j + 1)).Append(joined[i]);
                joined.InsertRange(i + 1, bridge);
            }
            return new List<NonConvexPolygon> { new NonConvexPolygon(joined, points, result.Sum(p => p.Area)) };
        }

        private static double Cross(Point2D a, Point2D b, Point2D c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        private static double Circumradius(Point2D a, Point2D b, Point2D c) =>
            a.DistanceTo(b) * b.DistanceTo(c) * c.DistanceTo(a) / (2 * Math.Abs(Cross(a, b, c)));

        /// <summary>The triangles of a mesh, as indices into the points it was built from.</summary>
        public class NonConvexTriangleMesh
        {
            public NonConvexTriangleMesh(List<PlaneIndexedTriangle> triangles) => Triangles = triangles;

            public List<PlaneIndexedTriangle> Triangles { get; }

            /// <summary>Turns triangles built on a subset of the points back to the indices of the full set.</summary>
            public static void ReIndexTriangles(IReadOnlyList<int> indices, PlaneIndexedTriangle[] triangles)
            {
                for (int i = 0; i < triangles.Length; i++)
                    triangles[i] = new PlaneIndexedTriangle(indices[triangles[i].IdxA], indices[triangles[i].IdxB], indices[triangles[i].IdxC]);
            }
        }

        /// <summary>A closed outline, as indices into the mesh points.</summary>
        public class NonConvexPolygon
        {
            public NonConvexPolygon(IReadOnlyList<int> indices, IReadOnlyList<Point2D> points, double? area = null)
            {
                Indices = indices;
                double doubleArea = 0;
                for (int i = 0, j = indices.Count - 1; i < indices.Count; j = i++)
                    doubleArea += (points[indices[j]].X - points[indices[i]].X) * (points[indices[j]].Y + points[indices[i]].Y);
                Area = area ?? Math.Abs(doubleArea) / 2;
            }

            public IReadOnlyList<int> Indices { get; }

            /// <summary>Enclosed area, in square pixels.</summary>
            public double Area { get; }

            /// <summary>The outline's corners, leaving out every vertex within the distance of the line kept past it (Douglas-Peucker).</summary>
            public Point2D[] GetSimplifiedShape(IReadOnlyList<Point2D> points, int maximumDistancePx)
            {
                var loop = Indices.Select(i => points[i]).ToList();
                if (loop.Count < 4) return loop.ToArray();
                // Start at a true corner: the vertex farthest from any other lies on the convex hull.
                int start = Enumerable.Range(1, loop.Count - 1).MaxBy(i => loop[0].SquaredDistanceTo(loop[i]));
                loop = loop.Skip(start).Concat(loop.Take(start)).ToList();
                int far = Enumerable.Range(1, loop.Count - 1).MaxBy(i => loop[0].SquaredDistanceTo(loop[i]));
                var keep = new bool[loop.Count];
                keep[0] = keep[far] = true;
                Simplify(loop, 0, far, maximumDistancePx, keep);
                Simplify(loop, far, loop.Count, maximumDistancePx, keep);
                return loop.Where((_, i) => keep[i]).ToArray();
            }

            private static void Simplify(List<Point2D> loop, int from, int to, double tolerance, bool[] keep)
            {
                Point2D a = loop[from], b = loop[to % loop.Count];
                int best = -1;
                double bestDistance = tolerance, length = a.DistanceTo(b);
                for (int i = from + 1; i < to; i++)
                {
                    var distance = length == 0 ? a.DistanceTo(loop[i]) : Math.Abs(Cross(a, b, loop[i])) / length;
                    if (distance > bestDistance) (best, bestDistance) = (i, distance);
                }
                if (best < 0) return;
                keep[best] = true;
                Simplify(loop, from, best, tolerance, keep);
                Simplify(loop, best, to, tolerance, keep);
            }
        }
    }
}
