// Stand-in for WpfCanvas.ProbeServices, which no registry here serves: the default layout services, doing the plane geometry (XY) that places probe points, width lines, rosettes and grid meshes.
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.PolygonArea;

namespace WpfCanvas.ProbeServices.DefaultServices
{
    internal static class Geo
    {
        public static Point3D Lerp(Point3D a, Point3D b, double t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);

        public static (double x, double y) Dir(Line3D l)
        {
            double dx = l.Pt1.X - l.Pt0.X, dy = l.Pt1.Y - l.Pt0.Y, len = Math.Sqrt(dx * dx + dy * dy);
            return len == 0 ? (1, 0) : (dx / len, dy / len);
        }

        public static Point3D Offset(Point3D p, (double x, double y) d, double s) => new(p.X + d.x * s, p.Y + d.y * s, p.Z);

        /// <summary>Width line of the given length, perpendicular to the direction, centred at p.</summary>
        public static Line3D Across(Point3D p, (double x, double y) d, double width)
        {
            var n = (-d.y, d.x);
            return new Line3D(Offset(p, n, -width / 2), Offset(p, n, width / 2));
        }
    }

    public class PolyLineLayoutService : IPolyLineLayoutService
    {
        public IReadOnlyList<Point3D> GetDivisionPoints(Line3D referenceLine, int innerPointsCount, double initialDeflection)
        {
            var d = Geo.Dir(referenceLine);
            var n = (-d.y, d.x);
            var result = new List<Point3D>();
            for (int i = 1; i <= innerPointsCount; i++)
            {
                double t = (double)i / (innerPointsCount + 1);
                // Parabolic bow: full deflection at the middle, none at the ends.
                result.Add(Geo.Offset(Geo.Lerp(referenceLine.Pt0, referenceLine.Pt1, t), n, initialDeflection * 4 * t * (1 - t)));
            }
            return result;
        }
    }

    public class BendLineLayoutService : PolyLineLayoutService, IBendLineLayoutService { }

    public class TorsionLineLayoutService : PolyLineLayoutService, ITorsionLineLayoutService { }

    public class ExtremeLineLayoutService : IExtremeLineLayoutService
    {
        public Point3D[] DistributePointsUniformly(Line3D directionLine, int pointCount, double segmentLength)
        {
            var d = Geo.Dir(directionLine);
            var mid = Geo.Lerp(directionLine.Pt0, directionLine.Pt1, 0.5);
            return Enumerable.Range(0, pointCount).Select(i => Geo.Offset(mid, d, (i - (pointCount - 1) / 2.0) * segmentLength)).ToArray();
        }
    }

    public class RodLineLayoutService : ExtremeLineLayoutService, IRodLineLayoutService
    {
        public IReadOnlyList<Point3D> GetEndGroupPoints(Line3D directionLine, int referencePointCount, double pointsDistance)
        {
            var d = Geo.Dir(directionLine);
            int first = (referencePointCount + 1) / 2, second = referencePointCount - first;
            var pts = Enumerable.Range(0, first).Select(i => Geo.Offset(directionLine.Pt0, d, i * pointsDistance)).ToList();
            pts.AddRange(Enumerable.Range(0, second).Select(i => Geo.Offset(directionLine.Pt1, d, -(second - 1 - i) * pointsDistance)));
            return pts;
        }
    }

    public class TransLineLayoutService : ITransLineLayoutService
    {
        /// <summary>count lines spread evenly along the reference line (over its end points or between them).</summary>
        public IEnumerable<Line3D> GetWidthLines(Line3D referenceLine, int count, double width, bool overEndPoints)
        {
            var d = Geo.Dir(referenceLine);
            for (int i = 0; i < count; i++)
                yield return Geo.Across(Geo.Lerp(referenceLine.Pt0, referenceLine.Pt1, Position(i, count, overEndPoints)), d, width);
        }

        /// <summary>Moves the width line to its index position on the axial line, keeping its length and direction.</summary>
        public Line3D PlaceWidthLineAtIndex(Line3D axialLine, Line3D widthLine, int index, int count, bool overEndPoints)
        {
            var target = Geo.Lerp(axialLine.Pt0, axialLine.Pt1, Position(index, count, overEndPoints));
            var mid = Geo.Lerp(widthLine.Pt0, widthLine.Pt1, 0.5);
            var shift = target - mid;
            return new Line3D(widthLine.Pt0 + shift, widthLine.Pt1 + shift);
        }

        private static double Position(int i, int count, bool overEndPoints) =>
            overEndPoints ? (count == 1 ? 0.5 : (double)i / (count - 1)) : (i + 1.0) / (count + 1);
    }

    public class CrackProbeLayoutService : ICrackProbeLayoutService
    {
        /// <summary>lineCount width lines along the guiding line from startOffset on, one per equal step.</summary>
        public Line3D[] GetWidthLines(double startOffset, Line3D guidingLine, int lineCount, double uniformWidth)
        {
            var d = Geo.Dir(guidingLine);
            double len = guidingLine.Length - startOffset, step = lineCount > 1 ? len / (lineCount - 1) : 0;
            return Enumerable.Range(0, lineCount).Select(i => Geo.Across(Geo.Offset(guidingLine.Pt0, d, startOffset + i * step), d, uniformWidth)).ToArray();
        }
    }

    public class RosetteProbeLayoutService : IRosetteProbeLayoutService
    {
        /// <summary>The centre, then ringCount rings of radialsCount points from innerRadius to radius; ring spacing grows by ringGradient. Edges join neighbours along rings and radials.</summary>
        public (List<Point3D> points, List<(int, int)> edges) CreateRosette(Point3D center, double radius, int radialsCount, int ringCount, double ringGradient, double innerRadius)
        {
            var points = new List<Point3D> { center };
            var edges = new List<(int, int)>();
            double totalWeight = Enumerable.Range(0, ringCount).Sum(r => Math.Pow(1 + ringGradient, r));
            double r0 = ringCount == 1 ? radius : innerRadius;
            double acc = 0;
            for (int ring = 0; ring < ringCount; ring++)
            {
                double rr = ringCount == 1 ? radius : r0 + (radius - r0) * acc / Math.Max(1e-12, totalWeight - 1);
                acc += Math.Pow(1 + ringGradient, ring);
                for (int k = 0; k < radialsCount; k++)
                {
                    double a = 2 * Math.PI * k / radialsCount;
                    points.Add(new Point3D(center.X + rr * Math.Cos(a), center.Y + rr * Math.Sin(a), center.Z));
                    int idx = points.Count - 1;
                    edges.Add((idx, ring == 0 ? 0 : idx - radialsCount));
                    if (k > 0) edges.Add((idx - 1, idx));
                }
                edges.Add((points.Count - 1, points.Count - radialsCount));
            }
            return (points, edges);
        }
    }

    public class DicAreaLayoutService : IDicAreaLayoutService
    {
        /// <summary>Rectangles and ellipses become their outline from the bounding box of the vertices; free shapes stay.</summary>
        public IReadOnlyList<Point3D> TransformPolygonIfNeeded(IReadOnlyList<Point3D> vertices, PolygonShape shape, int ellipsePointCount)
        {
            if (vertices == null || vertices.Count == 0 || shape == PolygonShape.Free) return vertices;
            double minX = vertices.Min(p => p.X), maxX = vertices.Max(p => p.X), minY = vertices.Min(p => p.Y), maxY = vertices.Max(p => p.Y), z = vertices[0].Z;
            if (shape == PolygonShape.Rectangle)
                return new[] { new Point3D(minX, minY, z), new Point3D(maxX, minY, z), new Point3D(maxX, maxY, z), new Point3D(minX, maxY, z) };
            double f = shape == PolygonShape.CircumscribedEllipse ? Math.Sqrt(2) : 1;
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2, rx = (maxX - minX) / 2 * f, ry = (maxY - minY) / 2 * f;
            return Enumerable.Range(0, ellipsePointCount).Select(i => 2 * Math.PI * i / ellipsePointCount)
                .Select(a => new Point3D(cx + rx * Math.Cos(a), cy + ry * Math.Sin(a), z)).ToArray();
        }

        public PolygonAreaResults CreateMesh(IReadOnlyList<Point3D> region, IReadOnlyList<IReadOnlyList<Point3D>> holes, IReadOnlyList<Point3D> customPoints) =>
            new PolygonAreaResults(customPoints.Where(p => Inside(region, holes, p)).ToArray(), Array.Empty<PlaneIndexedTriangle>(), new PolygonAreaInfo());

        /// <summary>A square grid of about approximatePointCount points inside the region and out of the holes, two triangles per full cell.</summary>
        public PolygonAreaResults CreateMesh(int approximatePointCount, IReadOnlyList<Point3D> region, IReadOnlyList<IReadOnlyList<Point3D>> holes, PolygonAreaGeneratorType meshType, int smoothingStepCount) =>
            new GalriNor.Common.PolygonArea.PolygonTriangulationProvider().Triangulate(approximatePointCount, region, holes, null);

        private static bool Inside(IReadOnlyList<Point3D> region, IReadOnlyList<IReadOnlyList<Point3D>> holes, Point3D p) =>
            InPolygon(region, p) && !(holes ?? Array.Empty<IReadOnlyList<Point3D>>()).Any(h => h != null && InPolygon(h, p));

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
