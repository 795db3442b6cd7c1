// Stand-in for GalriNor.Tracking, which no registry here serves: picks the shortest of the tracked width lines as the minimal width.
using GalriNor.Types.Geometry.Lines;

namespace GalriNor.Tracking.ShapeFitting
{
    public class MinWidthLocatorOptions
    {
        public int PolynomialDegree { get; set; }
        public int? NumberOfPoints { get; set; }
        public bool SkipMissingAndBoundaryPoints { get; set; }
    }

    public readonly struct MinWidthLocatorResult
    {
        public MinWidthLocatorResult(double? normalDistance) { NormalDistance = normalDistance; }

        /// <summary>Length of the minimal width line.</summary>
        public double? NormalDistance { get; }
    }

    public class MinWidthLocator
    {
        private MinWidthLocator(int lineCount) { LineCount = lineCount; }

        public int LineCount { get; }
        public MinWidthLocatorOptions Options { get; set; } = new MinWidthLocatorOptions();

        public static MinWidthLocator CreateFor3D(IReadOnlyList<Line3D?> referenceWidthLines) => new MinWidthLocator(referenceWidthLines.Count);

        /// <summary>The shortest present line (boundary lines skipped when the options say so); null when none.</summary>
        public Line3D? GetMinWidthLine3D(IReadOnlyList<Line3D?> widthLines, out MinWidthLocatorResult result)
        {
            int from = Options.SkipMissingAndBoundaryPoints && widthLines.Count > 2 ? 1 : 0;
            int to = Options.SkipMissingAndBoundaryPoints && widthLines.Count > 2 ? widthLines.Count - 1 : widthLines.Count;
            Line3D? best = null;
            for (int i = from; i < to; i++)
                if (widthLines[i] is { } l && (best == null || l.Length < best.Value.Length)) best = l;
            result = new MinWidthLocatorResult(best?.Length);
            return best;
        }
    }
}

namespace GalriNor.Tracking.ShapeFitting
{
    using GalriNor.Calibration.Intrinsics;
    using GalriNor.Types.Geometry;

    /// <summary>A chain of equal rectangles (length along the chain, width across), bent at their joints.</summary>
    public class BentRectangleChain
    {
        public BentRectangleChain(int nRects, double length, double width) { RectangleCount = nRects; Length = length; Width = width; }
        public int RectangleCount { get; }
        public double Length { get; }
        public double Width { get; }
    }

    public class RigidPoseResult
    {
        public Point3D[] WorldPoints { get; init; }
        public double ErrorRms { get; init; }
    }

    public class OffsetData
    {
        public double[] RectangleOffsets { get; init; }
    }

    public class ShapeObjectPose
    {
        public RigidPoseResult RigidPose { get; init; }
        public OffsetData OffsetData { get; init; }
    }

    public class PositionEstimate
    {
        private readonly ShapeObjectPose _pose;
        public PositionEstimate(ShapeObjectPose pose) { _pose = pose; }
        public ShapeObjectPose GetBestPose() => _pose;
    }

    /// <summary>
    /// Places the chain's image points in space: the depth follows from the known width and the
    /// first pair's pixel distance (z = f * width / d), and every point is back-projected at it.
    /// The error is the RMS of the pair widths' deviation from the known width.
    /// </summary>
    public static class PositionEstimator
    {
        public static PositionEstimate EstimatePositions3D(CameraModel camera, BentRectangleChain shape, Point2D[] undistortedPointsPx, bool tryOptimize)
        {
            var m = camera.Matrix;
            double d0 = undistortedPointsPx[0].DistanceTo(undistortedPointsPx[1]);
            double z = d0 > 0 ? m.Fx * shape.Width / d0 : 0;
            var world = undistortedPointsPx.Select(p => new Point3D((p.X - m.Cx) / m.Fx * z, (p.Y - m.Cy) / m.Fy * z, z)).ToArray();
            int pairs = world.Length / 2;
            double rms = Math.Sqrt(Enumerable.Range(0, pairs).Select(i => world[2 * i].DistanceTo(world[2 * i + 1]) - shape.Width).Select(e => e * e).DefaultIfEmpty(0).Average());
            var offsets = Enumerable.Range(0, Math.Max(0, pairs - 1)).Select(i =>
            {
                var a = new Point3D((world[2 * i].X + world[2 * i + 1].X) / 2, (world[2 * i].Y + world[2 * i + 1].Y) / 2, z);
                var b = new Point3D((world[2 * i + 2].X + world[2 * i + 3].X) / 2, (world[2 * i + 2].Y + world[2 * i + 3].Y) / 2, z);
                return a.DistanceTo(b) - shape.Length;
            }).ToArray();
            return new PositionEstimate(new ShapeObjectPose { RigidPose = new RigidPoseResult { WorldPoints = world, ErrorRms = rms }, OffsetData = new OffsetData { RectangleOffsets = offsets } });
        }
    }
}
