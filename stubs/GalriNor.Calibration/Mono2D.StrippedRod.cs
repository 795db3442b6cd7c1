// Stand-in for GalriNor.Calibration, which no registry here serves: striped calibration-rod detection (central line from the image's edge pixels, stripe points at the profile's rising crossings) and the equidistant fit that maps the stripes onto a straight, evenly spaced line.
using GalriNor.Calibration.Mono2D.StrippedRod;
using GalriNor.Calibration.Plane;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;

namespace GalriNor.Calibration.Mono2D
{
    public partial class MonoMapper
    {
        public Size2I FullImageSizePx => Calibration.Model.FullImageSizePx;
    }

    public partial class JoinedMonoMapper
    {
        /// <summary>True when no two cameras see a common world area, so each is fitted on its own.</summary>
        public bool CamerasIndependent =>
            !Mappers.SelectMany((a, i) => Mappers.Skip(i + 1), (a, b) => Overlap(a.ValidWorldRect, b.ValidWorldRect)).Any(o => o);

        private static bool Overlap(Rectangle2D? a, Rectangle2D? b) =>
            a.HasValue && b.HasValue && a.Value.X < b.Value.XMax && b.Value.X < a.Value.XMax && a.Value.Y < b.Value.YMax && b.Value.Y < a.Value.YMax;
    }
}

namespace GalriNor.Calibration.Mono2D.StrippedRod
{
    public enum RodSpecimenType { Round, Flat }

    public enum StatusCode { Ok, NoContrast, TooFewStripes }

    public class StrippedRodDetector2Params
    {
        public RodSpecimenType SpecimenType { get; private set; }
        public double PixelSize { get; private set; }
        public double StripeWorldSpacing { get; set; }

        public static StrippedRodDetector2Params Create(RodSpecimenType specimenType, MonoMapper mapper) =>
            new StrippedRodDetector2Params { SpecimenType = specimenType, PixelSize = mapper.AveragePixelSize };
    }

    public static class StrippedRodDetector2
    {
        /// <summary>
        /// The rod's axis: the principal axis of the pixels whose gradient reaches half the image's largest
        /// gradient (the stripe edges), spanning their extent. The largest gradient is returned as focus measure.
        /// </summary>
        public static (Line2D? line, StatusCode status, double maxGradient) TryDetectCentralLine(ImageB image, int cameraIndex,
            JoinedMonoMapper joinedCalibration, StrippedRodDetector2Params prms)
        {
            var grad = new double[image.Width, image.Height];
            double maxGradient = 0;
            for (int y = 0; y < image.Height - 1; y++)
                for (int x = 0; x < image.Width - 1; x++)
                {
                    grad[x, y] = Math.Max(Math.Abs(image[x + 1, y] - image[x, y]), Math.Abs(image[x, y + 1] - image[x, y]));
                    maxGradient = Math.Max(maxGradient, grad[x, y]);
                }
            var pts = new List<Point2D>();
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (maxGradient > 0 && grad[x, y] >= maxGradient / 2)
                        pts.Add(new Point2D(x, y));
            if (pts.Count < 2)
                return (null, StatusCode.NoContrast, maxGradient);

            double mx = pts.Average(p => p.X), my = pts.Average(p => p.Y);
            double cxx = pts.Sum(p => (p.X - mx) * (p.X - mx)), cyy = pts.Sum(p => (p.Y - my) * (p.Y - my)), cxy = pts.Sum(p => (p.X - mx) * (p.Y - my));
            double angle = 0.5 * Math.Atan2(2 * cxy, cxx - cyy), dx = Math.Cos(angle), dy = Math.Sin(angle);
            var proj = pts.Select(p => (p.X - mx) * dx + (p.Y - my) * dy).ToArray();
            double t0 = proj.Min(), t1 = proj.Max();
            return (new Line2D(mx + t0 * dx, my + t0 * dy, mx + t1 * dx, my + t1 * dy), StatusCode.Ok, maxGradient);
        }

        /// <summary>
        /// Samples the intensity along the line pixel by pixel and returns the sub-pixel points where it rises
        /// through its mean, one per stripe; crossings closer than half the expected stripe pitch are dropped.
        /// </summary>
        public static (IReadOnlyList<Point2D> points, StatusCode status) TryDetectLinePoints(ImageB image, Line2D line,
            PlaneMapper mapper, StrippedRodDetector2Params prms)
        {
            int n = (int)line.Length + 1;
            var samples = Enumerable.Range(0, n).Select(i => line.Pt0 + (line.Pt1 - line.Pt0) * (i / Math.Max(1.0, n - 1))).ToArray();
            var profile = samples.Select(p => (double)image[Math.Clamp((int)Math.Round(p.X), 0, image.Width - 1), Math.Clamp((int)Math.Round(p.Y), 0, image.Height - 1)]).ToArray();
            double mean = profile.Average();
            double minPitchPx = mapper.AveragePixelSize > 0 ? prms.StripeWorldSpacing / mapper.AveragePixelSize / 2 : 0;
            var points = new List<Point2D>();
            double lastT = double.NegativeInfinity;
            for (int i = 0; i + 1 < n; i++)
            {
                if (profile[i] >= mean || profile[i + 1] < mean)
                    continue;
                double t = i + (mean - profile[i]) / (profile[i + 1] - profile[i]);
                if (t - lastT < minPitchPx)
                    continue;
                lastT = t;
                points.Add(line.Pt0 + (line.Pt1 - line.Pt0) * (t / Math.Max(1.0, n - 1)));
            }
            return points.Count < 2 ? (null, StatusCode.TooFewStripes) : (points, StatusCode.Ok);
        }
    }
}

namespace GalriNor.Calibration.Mono2D.Reverse
{
    public class SingleCameraPoint
    {
        public SingleCameraPoint(int cameraIndex, Point2D posPx, Point2D posWorld) { CameraIndex = cameraIndex; PosPx = posPx; PosWorld = posWorld; }
        public int CameraIndex { get; }
        public Point2D PosPx { get; }
        public Point2D PosWorld { get; }
    }

    /// <summary>One stripe of the rod as seen by one or more cameras; Ordinal is null off the stripe pitch.</summary>
    public class JoinedCameraPoint
    {
        public JoinedCameraPoint(IReadOnlyList<SingleCameraPoint> points, int? ordinal) { Points = points; Ordinal = ordinal; }
        public IReadOnlyList<SingleCameraPoint> Points { get; }
        public int? Ordinal { get; }
    }

    public class TransformResult
    {
        public TransformResult(ITransform2D transform, double worldRmse) { Transform = transform; WorldRmse = worldRmse; }
        public ITransform2D Transform { get; }
        public double WorldRmse { get; }
    }

    public static class EquidistantPointTransformComputer
    {
        /// <summary>
        /// Maps each camera's stripe points into the world, numbers them by their distance along the rod's
        /// axis in stripe spacings and joins the points of one stripe. Independent cameras are numbered apart.
        /// </summary>
        public static IReadOnlyList<JoinedCameraPoint> TryExtractJoinedPoints(JoinedMonoMapper joinedCalibration,
            IReadOnlyList<Point2D>[] cameraPoints, double spacing, bool camerasIndependent = false)
        {
            var singles = cameraPoints.SelectMany((pts, c) => pts.Select(px => new SingleCameraPoint(c, px, joinedCalibration.Mappers[c].ImageToWorld(px)))).ToList();
            if (singles.Count < 2 || spacing <= 0)
                return null;
            var groups = camerasIndependent ? singles.GroupBy(s => s.CameraIndex).Select(g => g.ToList()) : new[] { singles };
            var result = new List<JoinedCameraPoint>();
            foreach (var group in groups)
            {
                var (origin, dir) = Axis(group.Select(s => s.PosWorld).ToList());
                var pos = group.Select(s => (s, t: (s.PosWorld.X - origin.X) * dir.X + (s.PosWorld.Y - origin.Y) * dir.Y)).ToList();
                double t0 = pos.Min(p => p.t);
                foreach (var byOrdinal in pos.GroupBy(p => (int)Math.Round((p.t - t0) / spacing)))
                {
                    var onPitch = byOrdinal.Where(p => Math.Abs(p.t - t0 - byOrdinal.Key * spacing) <= spacing / 4).Select(p => p.s).ToList();
                    if (onPitch.Count > 0)
                        result.Add(new JoinedCameraPoint(onPitch, byOrdinal.Key));
                    result.AddRange(byOrdinal.Select(p => p.s).Except(onPitch).Select(s => new JoinedCameraPoint(new[] { s }, null)));
                }
            }
            return result;
        }

        /// <summary>One transform for all cameras: the least-squares similarity that puts the stripes on the x axis at multiples of the spacing.</summary>
        public static TransformResult TryComputeLineTransformFitGlobal(IReadOnlyList<JoinedCameraPoint> joinedPoints, double spacing) =>
            Fit(joinedPoints.Where(j => j.Ordinal.HasValue).SelectMany(j => j.Points.Select(p => (p.PosWorld, j.Ordinal.Value))).ToList(), spacing);

        /// <summary>The same fit per camera; null when any camera cannot be fitted.</summary>
        public static TransformResult[] TryComputeLineTransformFitIndependent(int cameraCount, IReadOnlyList<JoinedCameraPoint> joinedPoints, double spacing)
        {
            var results = Enumerable.Range(0, cameraCount).Select(c => Fit(joinedPoints.Where(j => j.Ordinal.HasValue)
                .SelectMany(j => j.Points.Where(p => p.CameraIndex == c).Select(p => (p.PosWorld, j.Ordinal.Value))).ToList(), spacing)).ToArray();
            return results.Any(r => r == null) ? null : results;
        }

        private static TransformResult Fit(IReadOnlyList<(Point2D world, int ordinal)> pairs, double spacing)
        {
            if (pairs.Select(p => p.ordinal).Distinct().Count() < 2)
                return null;
            var ideal = pairs.Select(p => new Point2D(p.ordinal * spacing, 0)).ToArray();
            double mx = pairs.Average(p => p.world.X), my = pairs.Average(p => p.world.Y), mu = ideal.Average(p => p.X), mv = ideal.Average(p => p.Y);
            double sa = 0, sb = 0, ss = 0;
            for (int i = 0; i < pairs.Count; i++)
            {
                double x = pairs[i].world.X - mx, y = pairs[i].world.Y - my, u = ideal[i].X - mu, v = ideal[i].Y - mv;
                sa += x * u + y * v; sb += x * v - y * u; ss += x * x + y * y;
            }
            if (ss == 0)
                return null;
            double a = sa / ss, b = sb / ss;
            var transform = AffineTransform2D.FromCoeffs(a, -b, mu - a * mx + b * my, b, a, mv - b * mx - a * my);
            double rmse = Math.Sqrt(pairs.Select((p, i) => Sq(a * p.world.X - b * p.world.Y + transform.Tx - ideal[i].X) + Sq(b * p.world.X + a * p.world.Y + transform.Ty - ideal[i].Y)).Average());
            return new TransformResult(transform, rmse);
        }

        private static double Sq(double v) => v * v;

        private static (Point2D origin, Point2D dir) Axis(IReadOnlyList<Point2D> pts)
        {
            double mx = pts.Average(p => p.X), my = pts.Average(p => p.Y);
            double cxx = pts.Sum(p => (p.X - mx) * (p.X - mx)), cyy = pts.Sum(p => (p.Y - my) * (p.Y - my)), cxy = pts.Sum(p => (p.X - mx) * (p.Y - my));
            double angle = 0.5 * Math.Atan2(2 * cxy, cxx - cyy);
            return (new Point2D(mx, my), new Point2D(Math.Cos(angle), Math.Sin(angle)));
        }
    }
}
