// Stand-in for GalriNor.Calibration, which no registry here serves: estimates the perspective scale of a plane from how far a reference point has moved from the principal point of its camera.
using GalriNor.Types.Geometry;

namespace GalriNor.Calibration.Mono2D.PerspectiveEvaluator
{
    public class PerspectiveEvaluator
    {
        public enum EvaluationMethod { Fast, Precise }
    }

    public class PerspectiveCorrectionOptions
    {
        public PerspectiveEvaluator.EvaluationMethod Method { get; set; }
        public double Multiplier { get; set; } = 1;
    }

    public readonly struct PerspectiveInfo
    {
        public PerspectiveInfo(double scale, double deltaZ) { Scale = scale; DeltaZ = deltaZ; }

        /// <summary>Factor that maps current world positions back to the reference plane.</summary>
        public double Scale { get; }

        /// <summary>Movement of the plane towards the camera.</summary>
        public double DeltaZ { get; }
    }

    /// <summary>
    /// Treats a change of the reference point's distance from the principal point as a change of
    /// the plane's distance: scale = r_ref / r_now (times the multiplier's share of the change).
    /// </summary>
    public class PerspectiveScaleProvider
    {
        private readonly Point2D _principalPx;
        private readonly double _refRadiusPx;
        private readonly double _workingDistance;
        private readonly double _multiplier;

        private PerspectiveScaleProvider(Point2D principalPx, double refRadiusPx, double workingDistance, double multiplier)
        {
            _principalPx = principalPx;
            _refRadiusPx = refRadiusPx;
            _workingDistance = workingDistance;
            _multiplier = multiplier;
        }

        public PerspectiveInfo? Info { get; private set; }

        /// <summary>Null when the reference point is not seen or lies on the camera axis.</summary>
        public static PerspectiveScaleProvider TryCreate(Point2D refWorldPt, IReadOnlyList<MonoCalibration> calibrations, JoinedMonoMapper mapper, PerspectiveCorrectionOptions options)
        {
            var cam = mapper.PrimaryCameraMapper.WorldToSingleImage(new Point3D(refWorldPt.X, refWorldPt.Y, 0));
            if (cam is not { } c) return null;
            var model = calibrations[c.CameraIndex].Model;
            var roi = mapper.Mappers[c.CameraIndex].RoiPx;
            var principal = new Point2D(model.Matrix.Cx - roi.X, model.Matrix.Cy - roi.Y);
            double r = c.PointPx.DistanceTo(principal);
            if (r < 1e-9) return null;
            return new PerspectiveScaleProvider(principal, r, calibrations[c.CameraIndex].Coordinates.CsPose.WorkingDistance, options?.Multiplier ?? 1);
        }

        /// <summary>Reads the reference point's current image position (the first non-null entry).</summary>
        public void UpdateFrom(IReadOnlyList<Point2D?> cameraPtsPx)
        {
            var pt = cameraPtsPx.FirstOrDefault(p => p != null);
            if (pt == null) { Info = null; return; }
            double r = pt.Value.DistanceTo(_principalPx);
            if (r < 1e-9) { Info = null; return; }
            double scale = 1 + (_refRadiusPx / r - 1) * _multiplier;
            Info = new PerspectiveInfo(scale, _workingDistance * (1 - scale));
        }

        public override string ToString() => Info is { } i ? $"Scale={i.Scale:F6} DeltaZ={i.DeltaZ:F3}" : "No info";
    }
}

namespace GalriNor.Calibration.Mono2D.PerspectiveEvaluator
{
    /// <summary>Chooses the cameras of a 2D calibration that see a world point.</summary>
    public static class PerspectiveMotionEvaluator
    {
        /// <summary>The indexes of the cameras whose region of interest holds the world point, when at least two do (an overlap); otherwise null.</summary>
        public static int[] TryGetBestCameraIndexes(Point2D worldPoint, JoinedMonoMapper mapper)
        {
            var seen = new System.Collections.Generic.List<int>();
            for (int i = 0; i < mapper.CameraCount; i++)
                if (mapper.Mappers[i].IsInRoi(mapper.Mappers[i].WorldToImage(worldPoint))) seen.Add(i);
            return seen.Count >= 2 ? seen.ToArray() : null;
        }
    }
}
