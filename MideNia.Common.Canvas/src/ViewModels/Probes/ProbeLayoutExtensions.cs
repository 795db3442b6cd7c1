using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Lays out the inner points, width lines, segments and corners of the probes: the world
    /// positions come from the layout services, the camera pixels from the probe's coordinates mapper.
    /// </summary>
    internal static class ProbeLayoutExtensions
    {
        public static void DivideLineWorldUniform(this TorsionLineProbeViewModel probe, int count, IPolyLineLayoutService layoutService,
            Line3D? line, List<Point3D?> worldInnerPoints, double initialDeflection) =>
            DivideLine(probe.CoordinatesMapper, probe.InnerPoints, count, layoutService, line, worldInnerPoints, initialDeflection);

        public static void DivideLineWorldUniform(this BendLineProbeViewModel probe, int count, IPolyLineLayoutService layoutService,
            Line3D? line, List<Point3D?> worldInnerPoints, double initialDeflection) =>
            DivideLine(probe.CoordinatesMapper, probe.InnerPoints, count, layoutService, line, worldInnerPoints, initialDeflection);

        /// <summary>
        /// Keeps the placed inner points and only adds or removes to reach the count: a new point
        /// halves the stretch between the last inner point and the line end, removal takes the last.
        /// </summary>
        public static void AddOrRemoveInnerPointsIteratively(this BendLineProbeViewModel probe, int count, Line3D? line, List<Point3D?> worldInnerPoints)
        {
            while (worldInnerPoints.Count > count)
            {
                worldInnerPoints.RemoveAt(worldInnerPoints.Count - 1);
                probe.InnerPoints.RemoveAt(probe.InnerPoints.Count - 1);
            }

            while (worldInnerPoints.Count < count)
            {
                Point3D? added = null;
                if (line is { } l)
                {
                    var from = worldInnerPoints.LastOrDefault(p => p != null) ?? l.Pt0;
                    added = new Point3D((from.X + l.Pt1.X) / 2, (from.Y + l.Pt1.Y) / 2, (from.Z + l.Pt1.Z) / 2);
                }

                worldInnerPoints.Add(added);
                probe.InnerPoints.Add(added is { } addedPoint ? probe.CoordinatesMapper.WorldToSingleImage(addedPoint) : null);
            }
        }

        /// <summary>The width lines along the axial line, in world units and in camera pixels.</summary>
        public static void DivideLineWorldUniform(this TransLineProbeViewModel probe, double width, int count, ITransLineLayoutService layoutService,
            Line3D? line, bool overEndPoints, ref Line3D?[] worldWidthLines)
        {
            worldWidthLines = line is { } l
                ? layoutService.GetWidthLines(l, count, width, overEndPoints).Select(w => (Line3D?)w).ToArray()
                : new Line3D?[count];
            probe.WidthLines.Clear();
            foreach (var worldLine in worldWidthLines)
                probe.WidthLines.Add(ToCameraLine(probe.CoordinatesMapper, worldLine));
        }

        /// <summary>The two lines along the specimen edges, half the width to each side of the centre line.</summary>
        public static (CameraLine, CameraLine) GetEdgeDetectionLines(this TorsionLineProbeViewModel probe, ITorsionLineLayoutService layoutService,
            double width, Line3D? centerLine)
        {
            if (centerLine is not { } c) return (new CameraLine(), new CameraLine());
            double dx = c.Pt1.X - c.Pt0.X, dy = c.Pt1.Y - c.Pt0.Y, len = Math.Sqrt(dx * dx + dy * dy);
            if (len == 0) return (new CameraLine(), new CameraLine());
            var n = new Vector3D(-dy / len * width / 2, dx / len * width / 2, 0);
            return (ToCameraLine(probe.CoordinatesMapper, new Line3D(c.Pt0 + n, c.Pt1 + n)),
                ToCameraLine(probe.CoordinatesMapper, new Line3D(c.Pt0 - n, c.Pt1 - n)));
        }

        /// <summary>segmentCount segments of length l0 / segmentCount each, centred on the line.</summary>
        public static CameraLine[] GetDividedSegments(this ExtremeLineProbeBaseViewModel probe, IExtremeLineLayoutService layoutService,
            double l0, int segmentCount, Line3D? line)
        {
            if (line is not { } l || segmentCount <= 0) return Array.Empty<CameraLine>();
            var points = layoutService.DistributePointsUniformly(l, segmentCount + 1, l0 / segmentCount);
            return Enumerable.Range(0, segmentCount)
                .Select(i => ToCameraLine(probe.CoordinatesMapper, new Line3D(points[i], points[i + 1]))).ToArray();
        }

        /// <summary>
        /// Rebuilds the ladder with the rung count: rungs parallel to the first one, spread evenly up
        /// to the last corner.
        /// </summary>
        public static void GenerateRungs(this ValsaBexoolProbeViewModel probe, int rungCount)
        {
            var points = probe.ControlPoints;
            if (points.Count < 2 || points[0] is not { } p0 || points[1] is not { } p1 || points[points.Count - 1] is not { } last)
                return;
            var step = points.Count > 2 ? Sub(last.PointPx, p1.PointPx) : new Point2D(0, 0);
            points.Clear();
            for (var k = 0; k < Math.Max(1, rungCount); k++)
            {
                var f = rungCount > 1 ? (double)k / (rungCount - 1) : 0;
                points.Add(new CameraPointPx(p0.CameraIndex, Add(p0.PointPx, step, f)));
                points.Add(new CameraPointPx(p1.CameraIndex, Add(p1.PointPx, step, f)));
            }
        }

        /// <summary>Squares the ladder up from its first rung and its last corner.</summary>
        public static void KeepRectangularLadder(this ValsaBexoolProbeViewModel probe) => probe.GenerateRungs(probe.ControlPoints.Count / 2);

        public static void KeepMainPolygonRectangular(this DicAreaProbeViewModel probe, int vertexIndex) =>
            KeepRectangular(probe.Vertices, vertexIndex);

        public static void KeepHolePolygonRectangular(this DicAreaProbeViewModel probe, int vertexIndex, int holeIndex) =>
            KeepRectangular(probe.Holes[holeIndex], vertexIndex);

        public static bool TransformMainPolygonToBoundingRectangle(this DicAreaProbeViewModel probe) => ToBoundingRectangle(probe.Vertices);

        public static bool TransformHolePolygonsToBoundingRectangles(this DicAreaProbeViewModel probe) =>
            probe.Holes.Select(ToBoundingRectangle).ToList().All(done => done);

        public static bool TransformMainPolygonToEllipse(this DicAreaProbeViewModel probe, int pointCount, bool circumscribed) =>
            ToEllipse(probe.Vertices, pointCount, circumscribed);

        public static bool TransformHolePolygonsToEllipses(this DicAreaProbeViewModel probe, int pointCount, bool circumscribed) =>
            probe.Holes.Select(hole => ToEllipse(hole, pointCount, circumscribed)).ToList().All(done => done);

        private static void DivideLine(IDisplayCoordinatesMapper mapper, IList<CameraPointPx?> innerPoints, int count,
            IPolyLineLayoutService layoutService, Line3D? line, List<Point3D?> worldInnerPoints, double initialDeflection)
        {
            worldInnerPoints.Clear();
            if (line is { } l)
                worldInnerPoints.AddRange(layoutService.GetDivisionPoints(l, count, initialDeflection).Select(p => (Point3D?)p));
            else
                worldInnerPoints.AddRange(new Point3D?[count]);
            innerPoints.Clear();
            foreach (var p in worldInnerPoints)
                innerPoints.Add(p is { } world ? mapper.WorldToSingleImage(world) : null);
        }

        private static CameraLine ToCameraLine(IDisplayCoordinatesMapper mapper, Line3D? worldLine) =>
            worldLine is { } w ? new CameraLine(mapper.WorldToSingleImage(w.Pt0), mapper.WorldToSingleImage(w.Pt1)) : new CameraLine();

        /// <summary>
        /// After one corner of a four-corner outline moved, its two neighbours follow so that the
        /// outline stays an upright rectangle with the opposite corner fixed.
        /// </summary>
        private static void KeepRectangular(IList<CameraPointPx?> corners, int movedIndex)
        {
            if (corners.Count != 4 || corners[movedIndex] is not { } moved || corners[(movedIndex + 2) % 4] is not { } opposite) return;
            foreach (var n in new[] { (movedIndex + 1) % 4, (movedIndex + 3) % 4 })
            {
                if (corners[n] is not { } neighbour) continue;
                var sharesXWithOpposite = Math.Abs(neighbour.PointPx.X - opposite.PointPx.X) <= Math.Abs(neighbour.PointPx.Y - opposite.PointPx.Y);
                corners[n] = new CameraPointPx(neighbour.CameraIndex, sharesXWithOpposite
                    ? new Point2D(opposite.PointPx.X, moved.PointPx.Y)
                    : new Point2D(moved.PointPx.X, opposite.PointPx.Y));
            }
        }

        /// <summary>Replaces the outline with its bounding rectangle; refused when a corner is unplaced or on another camera.</summary>
        private static bool ToBoundingRectangle(IList<CameraPointPx?> outline)
        {
            if (outline.Count < 3 || outline.Any(p => p == null) || outline.Select(p => p.Value.CameraIndex).Distinct().Count() != 1) return false;
            var cam = outline[0].Value.CameraIndex;
            double minX = outline.Min(p => p.Value.PointPx.X), maxX = outline.Max(p => p.Value.PointPx.X);
            double minY = outline.Min(p => p.Value.PointPx.Y), maxY = outline.Max(p => p.Value.PointPx.Y);
            outline.Clear();
            foreach (var (x, y) in new[] { (minX, minY), (maxX, minY), (maxX, maxY), (minX, maxY) })
                outline.Add(new CameraPointPx(cam, new Point2D(x, y)));
            return true;
        }

        /// <summary>
        /// Replaces a rectangle with its ellipse as a polygon of pointCount points: through the corners
        /// when circumscribed, touching the sides otherwise.
        /// </summary>
        private static bool ToEllipse(IList<CameraPointPx?> outline, int pointCount, bool circumscribed)
        {
            if (outline.Count < 3 || pointCount < 3 || outline.Any(p => p == null)) return false;
            var cam = outline[0].Value.CameraIndex;
            double minX = outline.Min(p => p.Value.PointPx.X), maxX = outline.Max(p => p.Value.PointPx.X);
            double minY = outline.Min(p => p.Value.PointPx.Y), maxY = outline.Max(p => p.Value.PointPx.Y);
            double f = circumscribed ? Math.Sqrt(2) : 1, cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            double rx = (maxX - minX) / 2 * f, ry = (maxY - minY) / 2 * f;
            outline.Clear();
            for (var i = 0; i < pointCount; i++)
            {
                var a = 2 * Math.PI * i / pointCount;
                outline.Add(new CameraPointPx(cam, new Point2D(cx + rx * Math.Cos(a), cy + ry * Math.Sin(a))));
            }

            return true;
        }

        private static Point2D Sub(Point2D a, Point2D b) => new(a.X - b.X, a.Y - b.Y);

        private static Point2D Add(Point2D a, Point2D step, double f) => new(a.X + step.X * f, a.Y + step.Y * f);
    }
}
