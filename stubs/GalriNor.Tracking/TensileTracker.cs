// Stand-in for GalriNor.Tracking, which no registry here serves: fills in lost points of a line by extrapolating their recent motion and replaces jumps larger than the allowed error.
using GalriNor.Types.Geometry;

namespace GalriNor.Tracking.TensileTracker
{
    public class CoordinateEstimatorOptions
    {
        /// <summary>Neighbouring points considered (spatial size).</summary>
        public int PointSize { get; set; } = 3;

        /// <summary>Frames of history used to extrapolate (temporal size).</summary>
        public int TimeLength { get; set; } = 5;
    }

    public class ProcessorOptions
    {
        public CoordinateEstimatorOptions CoordinateEstimator { get; } = new CoordinateEstimatorOptions();
        public bool Is3D { get; set; }
        public bool PredictionEnabled { get; set; }
        public bool OutliersEnabled { get; set; }

        /// <summary>Largest accepted movement per frame; larger jumps count as outliers.</summary>
        public double MaxError { get; set; } = 5;

        public bool RunInParallel { get; set; }

        public void SetLocalArea(int timeLength, int pointSize)
        {
            CoordinateEstimator.TimeLength = timeLength;
            CoordinateEstimator.PointSize = pointSize;
        }

        public override string ToString() =>
            $"Prediction={PredictionEnabled} Outliers={OutliersEnabled} MaxError={MaxError} Time={CoordinateEstimator.TimeLength} Points={CoordinateEstimator.PointSize}";
    }

    public class TensileTrackerOptions
    {
        public ProcessorOptions ProcessorOptions { get; } = new ProcessorOptions();

        /// <summary>Frames a point may stay predicted before it is given up.</summary>
        public int MaxNonComputedFrames { get; set; } = 10;

        public bool IsEnabled => ProcessorOptions.PredictionEnabled || ProcessorOptions.OutliersEnabled;
    }

    public interface ITensileTracker
    {
        IReadOnlyList<Point3D?> CorrectedPoints { get; }

        void PredictPositions(double timeStampSeconds, IReadOnlyList<Point3D?> trackedPositions);

        /// <summary>Writes the corrected position of each point the image tracker should re-take; others become null.</summary>
        void GetPointsToReset(IList<Point3D?> resetPoints);
    }

    public class PredictiveTensileTracker : ITensileTracker
    {
        private readonly Point3D?[] _corrected;
        private readonly bool[] _predicted;
        private readonly List<(double t, Point3D?[] pts)> _history = new();

        public PredictiveTensileTracker(int pointCount, TensileTrackerOptions options)
        {
            Options = options;
            _corrected = new Point3D?[pointCount];
            _predicted = new bool[pointCount];
            NonComputedFrames = new int[pointCount];
        }

        public TensileTrackerOptions Options { get; }
        public IReadOnlyList<Point3D?> CorrectedPoints => _corrected;
        public int[] NonComputedFrames { get; }

        public void PredictPositions(double t, IReadOnlyList<Point3D?> tracked)
        {
            var p = Options.ProcessorOptions;
            for (int i = 0; i < _corrected.Length; i++)
            {
                var predicted = Extrapolate(i, t);
                var pt = tracked[i];
                bool outlier = p.OutliersEnabled && pt != null && predicted != null && pt.Value.DistanceTo(predicted.Value) > p.MaxError;
                _predicted[i] = (pt == null || outlier) && p.PredictionEnabled && predicted != null;
                _corrected[i] = _predicted[i] ? predicted : outlier ? null : pt;
                NonComputedFrames[i] = pt == null || outlier ? NonComputedFrames[i] + 1 : 0;
                if (!p.Is3D && _corrected[i] is { } c) _corrected[i] = new Point3D(c.X, c.Y, 0);
            }
            _history.Add((t, _corrected.ToArray()));
            if (_history.Count > Math.Max(2, p.CoordinateEstimator.TimeLength)) _history.RemoveAt(0);
        }

        public void GetPointsToReset(IList<Point3D?> resetPoints)
        {
            for (int i = 0; i < resetPoints.Count && i < _corrected.Length; i++)
                resetPoints[i] = _predicted[i] ? _corrected[i] : null;
        }

        /// <summary>Linear extrapolation from the last two known positions.</summary>
        private Point3D? Extrapolate(int i, double t)
        {
            var known = _history.Where(h => h.pts[i] != null).ToList();
            if (known.Count == 0) return null;
            var last = known[^1];
            if (known.Count == 1 || last.t == known[^2].t) return last.pts[i];
            var prev = known[^2];
            var v = (last.pts[i].Value - prev.pts[i].Value) * (1 / (last.t - prev.t));
            return last.pts[i].Value + v * (t - last.t);
        }
    }

    /// <summary>Gives a point up (null) once it has been predicted for more than MaxNonComputedFrames frames.</summary>
    public class ProbatoryTensileTrackerDecorator : ITensileTracker
    {
        private readonly PredictiveTensileTracker _inner;
        private readonly Point3D?[] _corrected;

        public ProbatoryTensileTrackerDecorator(PredictiveTensileTracker inner)
        {
            _inner = inner;
            _corrected = new Point3D?[inner.CorrectedPoints.Count];
        }

        public TensileTrackerOptions Options => _inner.Options;
        public IReadOnlyList<Point3D?> CorrectedPoints => _corrected;

        public void PredictPositions(double t, IReadOnlyList<Point3D?> tracked)
        {
            _inner.PredictPositions(t, tracked);
            for (int i = 0; i < _corrected.Length; i++)
                _corrected[i] = _inner.NonComputedFrames[i] > Options.MaxNonComputedFrames ? null : _inner.CorrectedPoints[i];
        }

        public void GetPointsToReset(IList<Point3D?> resetPoints)
        {
            _inner.GetPointsToReset(resetPoints);
            for (int i = 0; i < resetPoints.Count && i < _corrected.Length; i++)
                if (_corrected[i] == null) resetPoints[i] = null;
        }
    }
}
