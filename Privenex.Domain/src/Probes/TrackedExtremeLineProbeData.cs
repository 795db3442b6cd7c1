/*
 * Follows the L0 lines of an extreme-line probe from per-update point positions and derives
 * lengths, deltas and strains from them. UpdateTrackedPositions rebuilds one nullable line per L0
 * line, decides whether tracking has stopped and picks the longest line. CommitLastUpdate then
 * records that index so the next update can check whether that line was lost. Each derived figure
 * comes from a Compute method wrapped in a CachedValue. ResetCachedProperties resets all nine
 * caches and no method here calls it. DeepCloneFields copies lines, indices, stop flag and caches
 * into another instance.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    internal class TrackedExtremeLineProbeData
    {
        /// <summary>
        /// Supplies L0LineCount, L0SegmentCount, the reference length L0, StopTrackingWhenLost and
        /// LinearStrainThresholdPercent, which the computations below read.
        /// </summary>
        private readonly Reference.IReadOnlyExtremeLineProbe _referenceExtremeLineProbe;
        /// <summary>
        /// One slot per L0 line, sized once in the constructor; a slot is null when either endpoint
        /// was missing in the latest update.
        /// </summary>
        private readonly Line3D?[] _trackedL0Lines;
        /// <summary>
        /// Index of the longest line as of the last CommitLastUpdate; written only when
        /// StopTrackingWhenLost is set, and UpdateTrackedPositions checks that line to decide
        /// whether tracking stops.
        /// </summary>
        private int? _prevMaxL0LineIndex;
        private readonly CachedValue<double?> _cachedAverageStrainPercent;
        private readonly CachedValue<double?> _cachedAverageTrueStrainPercent;
        private readonly CachedValue<double?> _cachedMaxStrainPercent;
        private readonly CachedValue<double?> _cachedMaxTrueStrainPercent;
        private readonly CachedValue<double?> _cachedAverageLength;
        private readonly CachedValue<double?> _cachedMaxLength;
        private readonly CachedValue<double?> _cachedAverageDeltaLength;
        private readonly CachedValue<double?> _cachedDeltaMaxLength;
        /// <summary>
        /// Reads AverageStrainPercent through its cache, so both must be reset together, as
        /// ResetCachedProperties does.
        /// </summary>
        private readonly CachedValue<bool> _cachedAreValuesAveraged;

        public IReadOnlyList<Line3D?> TrackedL0Lines => _trackedL0Lines;

        /// <summary>
        /// This is the maximum (L0) line.
        /// It is just the longest l0 line independent if it is calibrated or not.
        /// </summary>
        public int? MaxL0LineIndex { get; private set; }

        /// <summary>
        /// Indicates if tracking has been stopped because we lost tracking of any point of any extremeline point.
        /// </summary>
        internal bool TrackingStopped { get; private set; }

        public double? AverageStrainPercent => _cachedAverageStrainPercent.Value;

        public double? MaxStrainPercent => _cachedMaxStrainPercent.Value;

        public double? AverageTrueStrainPercent => _cachedAverageTrueStrainPercent.Value;

        public double? MaxTrueStrainPercent => _cachedMaxTrueStrainPercent.Value;

        public double? AverageLength => _cachedAverageLength.Value;

        public double? MaxLength => _cachedMaxLength.Value;

        public double? AverageDeltaLength => _cachedAverageDeltaLength.Value;

        public double? DeltaMaxLength => _cachedDeltaMaxLength.Value;

        public bool ValuesAveraged => _cachedAreValuesAveraged.Value;

        public TrackedExtremeLineProbeData(Reference.IReadOnlyExtremeLineProbe probe)
        {
            _referenceExtremeLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            // Array.Copy in DeepCloneFields needs the clone's array to be at least this long,
            // which holds when both wrap probes with the same L0LineCount.
            _trackedL0Lines = new Line3D?[probe.L0LineCount];

            _cachedAverageStrainPercent = new CachedValue<double?>(ComputeAverageStrainPercent);
            _cachedMaxStrainPercent = new CachedValue<double?>(ComputeMaxStrainPercent);

            _cachedAverageTrueStrainPercent = new CachedValue<double?>(ComputeAverageTrueStrainPercent);
            _cachedMaxTrueStrainPercent = new CachedValue<double?>(ComputeMaxTrueStrainPercent);
            _cachedAverageLength = new CachedValue<double?>(ComputeAverageLength);
            _cachedMaxLength = new CachedValue<double?>(ComputeMaxLength);

            _cachedAverageDeltaLength = new CachedValue<double?>(ComputeAverageDeltaLength);
            _cachedDeltaMaxLength = new CachedValue<double?>(ComputeDeltaMaxLength);

            _cachedAreValuesAveraged = new CachedValue<bool>(AreValuesAveraged);
        }

        /// <summary>
        /// This method is used when deep cloning.
        /// Sets the state variables.
        /// </summary>
        internal void DeepCloneFields(TrackedExtremeLineProbeData clone)
        {
            if (clone == null)
            {
                throw new ArgumentNullException(nameof(clone));
            }
            // Line3D? is a nullable struct, so the clone receives its own copies of the line
            // values.
            Array.Copy(_trackedL0Lines, clone._trackedL0Lines, _trackedL0Lines.Length);
            clone.MaxL0LineIndex = this.MaxL0LineIndex;
            clone._prevMaxL0LineIndex = _prevMaxL0LineIndex;
            clone.TrackingStopped = this.TrackingStopped;

            // Each of the nine caches of the clone is given its counterpart in this instance
            // through SetValueIfCached.
            clone._cachedAverageStrainPercent.SetValueIfCached(_cachedAverageStrainPercent);
            clone._cachedMaxStrainPercent.SetValueIfCached(_cachedMaxStrainPercent);
            clone._cachedAverageTrueStrainPercent.SetValueIfCached(_cachedAverageTrueStrainPercent);
            clone._cachedMaxTrueStrainPercent.SetValueIfCached(_cachedMaxTrueStrainPercent);
            clone._cachedAverageLength.SetValueIfCached(_cachedAverageLength);
            clone._cachedMaxLength.SetValueIfCached(_cachedMaxLength);
            clone._cachedAverageDeltaLength.SetValueIfCached(_cachedAverageDeltaLength);
            clone._cachedDeltaMaxLength.SetValueIfCached(_cachedDeltaMaxLength);
            clone._cachedAreValuesAveraged.SetValueIfCached(_cachedAreValuesAveraged);
        }

        /// <summary>
        /// Only place the caches are reset; no method of this class calls it, so whoever calls
        /// UpdateTrackedPositions must call this as well or the figures keep describing the old
        /// lines.
        /// </summary>
        public void ResetCachedProperties()
        {
            _cachedAverageStrainPercent.Reset();
            _cachedMaxStrainPercent.Reset();

            _cachedAverageTrueStrainPercent.Reset();
            _cachedMaxTrueStrainPercent.Reset();

            _cachedAverageLength.Reset();
            _cachedMaxLength.Reset();

            _cachedAverageDeltaLength.Reset();
            _cachedDeltaMaxLength.Reset();

            _cachedAreValuesAveraged.Reset();
        }

        /// <summary>
        /// Expected order is UpdateTrackedPositions, then CommitLastUpdate once the whole update
        /// succeeded; without the commit the next update still checks against the older index.
        /// </summary>
        internal void UpdateTrackedPositions(IReadOnlyList<Point3D?> trackedPoints)
        {
            UpdateTrackedL0LinesFromPoints(trackedPoints);

            // Tracking stops only when the line that was longest at the last commit is now lost.
            // Losing any other line does not stop it. Once stopped, it stays stopped, and
            // _prevMaxL0LineIndex no longer advances.
            if (_referenceExtremeLineProbe.StopTrackingWhenLost && _prevMaxL0LineIndex.HasValue)
            {
                TrackingStopped = TrackingStopped || !_trackedL0Lines[_prevMaxL0LineIndex.Value].HasValue;
            }
            // A stopped probe reports no longest line; otherwise the longest currently tracked
            // line is chosen, or null if none is tracked.
            MaxL0LineIndex = TrackingStopped ? null : FindMaxL0LineIndex();
        }

        /// <summary>
        /// Call this method from outer class when the updating of positions has been finished
        /// and no exceptions occurred.
        /// </summary>
        internal void CommitLastUpdate()
        {
            // Records only when StopTrackingWhenLost is set and tracking still runs; nothing is
            // recorded while no line is tracked, so _prevMaxL0LineIndex stays null until some
            // update finds a longest line.
            if (_referenceExtremeLineProbe.StopTrackingWhenLost && !TrackingStopped)
            {
                if (MaxL0LineIndex.HasValue)
                {
                    _prevMaxL0LineIndex = MaxL0LineIndex;
                }
            }
        }

        private void UpdateTrackedL0LinesFromPoints(IReadOnlyList<Point3D?> trackedPoints)
        {
            // Line i runs from point i to point i + L0SegmentCount, so trackedPoints needs at
            // least L0LineCount + L0SegmentCount entries. Example: with L0SegmentCount 2 and three
            // lines, the lines are p0 to p2, p1 to p3 and p2 to p4, using five points.
            for (int i = 0; i < _trackedL0Lines.Length; ++i)
            {
                Point3D? startPoint = trackedPoints[i];
                Point3D? endPoint = trackedPoints[i + _referenceExtremeLineProbe.L0SegmentCount];
                if (startPoint.HasValue && endPoint.HasValue)
                {
                    _trackedL0Lines[i] = new Line3D(startPoint.Value, endPoint.Value);
                }
                else
                {
                    _trackedL0Lines[i] = null;
                }
            }
        }

        /// <summary>
        /// Scans once for the longest non-null line; ties keep the first index because the
        /// comparison is strict. A null length never wins against a value, since the lifted &gt;
        /// yields false, but while no length has been seen a null slot is taken provisionally.
        /// Example: lengths [null, 5, 3] give index 1; all null gives null.
        /// </summary>
        private int? FindMaxL0LineIndex()
        {
            int indexOfMaxL0Line = -1;
            double? maxL0Length = null;
            for (int i = 0; i < _trackedL0Lines.Length; ++i)
            {
                double? currentLength = _trackedL0Lines[i]?.Length;
                if (maxL0Length == null || currentLength > maxL0Length)
                {
                    maxL0Length = currentLength;
                    indexOfMaxL0Line = i;
                }
            }
            return maxL0Length == null ? null : indexOfMaxL0Line;
        }

        /// <summary>
        /// Length of the line at MaxL0LineIndex; null when tracking has stopped or no line is
        /// tracked.
        /// </summary>
        private double? ComputeMaxLength()
        {
            if (TrackingStopped)
            {
                return null;
            }
            if (!MaxL0LineIndex.HasValue)
            {
                return null;
            }
            return _trackedL0Lines[MaxL0LineIndex.Value]?.Length;
        }

        private double? ComputeDeltaMaxLength()
        {
            if (TrackingStopped)
            {
                return null;
            }
            if (MaxLength == null)
            {
                return null;
            }
            // Example: MaxLength 10.5 and L0 10 give 0.5; L0 is cast to double for the
            // subtraction.
            return MaxLength - (double)_referenceExtremeLineProbe.L0;
        }

        private double? ComputeAverageDeltaLength()
        {
            if (TrackingStopped)
            {
                return null;
            }
            if (AverageLength == null)
            {
                return null;
            }
            return AverageLength - (double)_referenceExtremeLineProbe.L0;
        }

        private double? ComputeMaxStrainPercent()
        {
            if (TrackingStopped)
            {
                return null;
            }
            if (MaxLength == null)
            {
                return null;
            }

            double? referenceValue = (double)_referenceExtremeLineProbe.L0;
            // Applies TrackedLineProbe's strain formula to the longest line against the single
            // reference length L0.
            return TrackedLineProbe.ComputeStrainPercent(referenceValue, MaxLength.Value);
        }

        private double? ComputeMaxTrueStrainPercent()
        {
            if (TrackingStopped)
            {
                return null;
            }
            if (MaxLength == null)
            {
                return null;
            }
            double? referenceValue = (double)_referenceExtremeLineProbe.L0;
            return TrackedLineProbe.ComputeTrueStrainPercent(referenceValue, MaxLength.Value);
        }

        /// <summary>
        /// This is the criteria how unexpectedFirstAndTrackMarkerSkipped=True should be handled.
        /// Should we log numbers anyways or not?
        /// If the values have been sufficiently averaged we log the numbers anyways.
        /// </summary>
        private bool AreValuesAveraged()
        {
            // Example: a threshold of 0.5 with average strain -0.3 gives true and 0.7 gives false;
            // after tracking stops AverageStrainPercent is null and the result is false.
            decimal? linearLimitPercent = _referenceExtremeLineProbe.LinearStrainThresholdPercent;
            if (linearLimitPercent == null)
            {
                // We don't know about the state of the averaging...we consider this as "not averaged yet".
                return false;
            }
            // Check linear limit for Logging
            if (this.AverageStrainPercent.HasValue)
            {
                return Math.Abs(this.AverageStrainPercent.Value) < (double)linearLimitPercent.Value;
            }
            return false;
        }

        private double? ComputeAverageLength()
        {
            if (TrackingStopped)
            {
                return null;
            }
            // Enumerable.Average over nullable values skips nulls and returns null when every slot
            // is null. Example: lengths [10, null, 12] average to 11.
            double? average = _trackedL0Lines.Average(line => line?.Length);
            return average;
        }

        private double? ComputeAverageStrainPercent() => ComputeAverageAnyStrainPercent(TrackedLineProbe.ComputeStrainPercent);

        private double? ComputeAverageTrueStrainPercent() => ComputeAverageAnyStrainPercent(TrackedLineProbe.ComputeTrueStrainPercent);

        private double? ComputeAverageAnyStrainPercent(Func<double?, double?, double?> computeStrainFunc)
        {
            if (TrackingStopped)
            {
                return null;
            }
            // Sum over nullable values skips lost lines and gives 0, not null, when all are lost,
            // so the count check below is what yields null.
            double? trackedLength = this._trackedL0Lines.Sum(line => line?.Length);
            var trackedLineCount = this._trackedL0Lines.Count(line => line != null);
            if (trackedLineCount == 0)
            {
                return null;
            }
            double referenceValue = (double)this._referenceExtremeLineProbe.L0 * trackedLineCount;
            return computeStrainFunc(referenceValue, trackedLength);
        }
    }
}
