/*
 * Tracks one probe's points frame by frame and reports deflection and sway computed from them.
 * UpdatePositionsImpl copies the new tracked positions and, once computational objects exist, asks
 * the reference probe's Computer to fill the deformed arrays in place. Min, max and average values
 * come from a lazily cached array of per-point differences between the deformed and reference
 * projected points; ResetCachedProperties clears that cache so it is rebuilt on the next read.
 * Display points are likewise built lazily and dropped on every position update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    internal class TrackedValsaBexoolProbe : TrackedProbe, IComputedValsaBexoolProbe, IScriptValsaBexoolProbe
    {
        /// <summary>
        /// Source of point count, calibration, reference points, the primary index and the SwapXy
        /// flag; it is shared with clones created by CreateNewInstance.
        /// </summary>
        private readonly ComputedValsaBexoolProbe _referenceValsaBexoolProbe;
        /// <summary>
        /// All four per-point arrays are sized once from the reference point count and are
        /// overwritten in place, never replaced.
        /// </summary>
        private readonly Point3D?[] _trackedPoints;
        private readonly Point3D?[] _deformedProjectedPoints;
        private readonly Point3D?[] _deformedPointsNoRotation;
        private readonly Vector3D?[] _directionVectorsNoRotation;
        /// <summary>
        /// Holds the result of GetProjectedPointDiffsAsArray until ResetCachedProperties runs, so
        /// it keeps the deformed points from when it was filled.
        /// </summary>
        private readonly CachedValue<Vector3D?[]> _cachedPointDiffs;
        
        private IReadOnlyList<Point3D?> ReferenceProjectedPoints => _referenceValsaBexoolProbe.ReferenceProjectedPoints;
        
        /// <summary>
        /// Null means not yet built; GetDisplayPoints fills it and UpdatePositionsImpl clears it.
        /// </summary>
        private Point3D?[] _displayPoints;
        private TrackedValsaBexoolProbe _previous;

        /// <summary>
        /// A null probe throws before any array is created.
        /// </summary>
        public TrackedValsaBexoolProbe(ComputedValsaBexoolProbe probe)
            : base(probe)
        {
            _referenceValsaBexoolProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            var pointCount = probe.GetReferencePointCount(false);
            _trackedPoints = new Point3D?[pointCount];
            _deformedProjectedPoints = new Point3D?[pointCount];
            _deformedPointsNoRotation = new Point3D?[pointCount];
            _directionVectorsNoRotation = new Vector3D?[pointCount];
            _cachedPointDiffs = new CachedValue<Vector3D?[]>(GetProjectedPointDiffsAsArray);
        }

        public override TrackedProbe Previous
        {
            get { return _previous; }
            set
            {
                // Only null or another TrackedValsaBexoolProbe is accepted, so the cast below
                // cannot fail.
                if (value != null && !(value is TrackedValsaBexoolProbe))
                    throw new ArgumentException("TrackedValsaBexoolProbe expected");
                _previous = (TrackedValsaBexoolProbe)value;
            }
        }

        /// <summary>
        /// Integer division on the reference point count: 10 points give 10 / 2 − 1 = 4, and 11
        /// points also give 4.
        /// </summary>
        internal int SegmentCount => _referenceValsaBexoolProbe.GetReferencePointCount(false) / 2 - 1;
        
        /// <summary>
        /// Reference points estimated during Configuration Mode (full estimatedPoints, including grid+rest).
        /// </summary>
        public IReadOnlyList<Point3D?> ReferencePoints => _referenceValsaBexoolProbe.ReferencePoints;

        public IReadOnlyList<Point3D?> TrackedPoints => _trackedPoints;
        
        /// <summary>
        /// Result of deformation in the real world (without rotation adjustment).
        /// </summary>
        public IReadOnlyList<Point3D?> DeformedPointsNoRotation => _deformedPointsNoRotation;

        public IReadOnlyList<Vector3D?> DirectionVectorsNoRotation => _directionVectorsNoRotation;

        /// <inheritdoc />
        double? IScriptValsaBexoolProbe.AverageDeflection => GetCurrentValsaBexoolValueInternal(ComputedValueType.AverageDeflection);

        /// <inheritdoc />
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);
            // The clone comes from CreateNewInstance with the same reference probe, so its arrays
            // already have matching lengths for Array.Copy.
            var clone = (TrackedValsaBexoolProbe)deepClone;
            Array.Copy(_trackedPoints, clone._trackedPoints, _trackedPoints.Length);
            Array.Copy(_deformedProjectedPoints, clone._deformedProjectedPoints, _deformedProjectedPoints.Length);
            Array.Copy(_deformedPointsNoRotation, clone._deformedPointsNoRotation, _deformedPointsNoRotation.Length);
            Array.Copy(_directionVectorsNoRotation, clone._directionVectorsNoRotation, _directionVectorsNoRotation.Length);
            clone._displayPoints = _displayPoints?.ToArray(); // note that we need new array instance
            // The diff cache is carried over only if it was already computed here; otherwise the
            // clone computes it on first use.
            clone._cachedPointDiffs.SetValueIfCached(_cachedPointDiffs);
        }

        /// <inheritdoc />
        protected override TrackedProbe CreateNewInstance()
        {
            return new TrackedValsaBexoolProbe(_referenceValsaBexoolProbe);
        }

        /// <inheritdoc />
        protected internal override void ResetCachedProperties()
        {
            _cachedPointDiffs.Reset();
        }

        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            if (trackedPositions == null)
                throw new ArgumentNullException(nameof(trackedPositions));
            // The count must match exactly, because every index maps to the same reference point.
            if (_trackedPoints.Length != trackedPositions.Count)
                throw new ArgumentException("Number of tracked points and provided array length must be the same.");
            for (int i = 0; i < _trackedPoints.Length; i++)
            {
                _trackedPoints[i] = trackedPositions[i];
            }

            // Forces GetDisplayPoints to rebuild from the new tracked positions.
            _displayPoints = null;
            if (areComputationalObjectsCreated)
            {
                // If Computer is null the whole call is skipped, including the Calibration check,
                // and the deformed arrays keep their previous contents.
                _referenceValsaBexoolProbe.Computer?.ComputeDeformedPositions(_referenceValsaBexoolProbe.Calibration ?? throw new InvalidOperationException("Calibration"), 
                    _referenceValsaBexoolProbe.ReferenceEstimatedPoints, _trackedPoints, 
                    _deformedProjectedPoints, _referenceValsaBexoolProbe.SwapXy,
                    _deformedPointsNoRotation, _directionVectorsNoRotation);
            }

            return _trackedPoints.Length;
        }

        /// <inheritdoc />
        protected internal override int UpdateTrackerPoints(
            IList<Point3D?> movedPoints, 
            IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes)
        {
            if (movedPoints == null)
                throw new ArgumentNullException(nameof(movedPoints));
            return _trackedPoints.Length;
        }

        /// <inheritdoc />
        protected override void CommitLastUpdateImpl()
        {   
        }

        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            return GetDisplayPoints();
        }

        /// <inheritdoc />
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveraging)
        {
            // The result is never marked as averaged.
            return new ComputedValue
            {
                IsAveraged = false,
                Value = GetCurrentValsaBexoolValueInternal(valueType)
            };
        }

        private Func<Vector3D?, double?> GetDeflectionCoordSelector()
        {
            // SwapXy exchanges the axes: deflection reads Y and sway reads X normally, and it is
            // the other way round when SwapXy is set.
            return _referenceValsaBexoolProbe.SwapXy
                ? new Func<Vector3D?, double?>(diff => diff?.X)
                : new Func<Vector3D?, double?>(diff => diff?.Y);
        }

        private Func<Vector3D?, double?> GetSwayCoordSelector()
        {
            return _referenceValsaBexoolProbe.SwapXy
                ? new Func<Vector3D?, double?>(diff => diff?.Y)
                : new Func<Vector3D?, double?>(diff => diff?.X);
        }

        private double? GetCurrentValsaBexoolValueInternal(ComputedValueType valueType)
        {
            var deflectionCoordSel = GetDeflectionCoordSelector();
            var swayCoordSel = GetSwayCoordSelector();
            switch (valueType)
            {
                case ComputedValueType.Deflection:
                    // The primary values use the single point at PrimaryPointIndex and bypass the
                    // cached diff array.
                    return ComputeCurrentPrimaryDiff(deflectionCoordSel);
                case ComputedValueType.MinDeflection:
                    return ComputeCurrentMinDiff(deflectionCoordSel);
                case ComputedValueType.MinAbsDeflection:
                    return ComputeCurrentMinAbsDiff(deflectionCoordSel);
                case ComputedValueType.MaxDeflection:
                    return ComputeCurrentMaxDiff(deflectionCoordSel);
                case ComputedValueType.MaxAbsDeflection:
                    return ComputeCurrentMaxAbsDiff(deflectionCoordSel);
                case ComputedValueType.AverageDeflection:
                    return ComputeCurrentAverageDiff(deflectionCoordSel);

                case ComputedValueType.Sway:
                    return ComputeCurrentPrimaryDiff(swayCoordSel);
                case ComputedValueType.MinSway:
                    return ComputeCurrentMinDiff(swayCoordSel);
                case ComputedValueType.MinAbsSway:
                    return ComputeCurrentMinAbsDiff(swayCoordSel);
                case ComputedValueType.MaxSway:
                    return ComputeCurrentMaxDiff(swayCoordSel);
                case ComputedValueType.MaxAbsSway:
                    return ComputeCurrentMaxAbsDiff(swayCoordSel);
                case ComputedValueType.AverageSway:
                    return ComputeCurrentAverageDiff(swayCoordSel);
            }

            // Any value type not listed above, such as one unrelated to deflection or sway, ends
            // here.
            throw new ArgumentOutOfRangeException(nameof(valueType), valueType, $"Output value type not supported for {Id} probe.");
        }

        public IReadOnlyList<Point3D?> GetDisplayPoints()
        {
            // The transform runs only when a MotionRemover exists and the cache is empty.
            if (MotionRemover != null && _displayPoints == null)
            {
                // If every tracked point is null, nothing is cached and the tracked points are
                // returned as they are, so this check repeats on each call.
                if (TrackedPoints.Any(pt => pt != null))
                {
                    _displayPoints = TrackedPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
                }
            }

            return _displayPoints ?? TrackedPoints;
        }

        private Vector3D?[] GetProjectedPointDiffsAsArray()
        {
            // Zip stops at the shorter sequence. The nullable subtraction yields null wherever
            // either point is missing.
            return ReferenceProjectedPoints.Zip(_deformedProjectedPoints, (refPt, defPt) => defPt - refPt).ToArray();
        }

        /// <summary>
        /// Null passes through, so the LINQ aggregates below can skip it.
        /// </summary>
        private static double? Abs(double? v) => v == null ? null : Math.Abs(v.Value);

        private double? ComputeCurrentPrimaryDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // Yields null if either the deformed or the reference primary point is missing.
            var diff = _deformedProjectedPoints[_referenceValsaBexoolProbe.PrimaryPointIndex] - ReferenceProjectedPoints[_referenceValsaBexoolProbe.PrimaryPointIndex];
            return coordsSelector(diff);
        }

        private double? ComputeCurrentMinDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // LINQ Min over double? skips nulls and returns null when every value is null. For
            // axis values {−2, null, 3} it returns −2.
            return _cachedPointDiffs.Value.Select(coordsSelector).Min();
        }

        private double? ComputeCurrentMinAbsDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // The absolute value is taken before comparing: for {−2, null, 3} this gives 2.
            return _cachedPointDiffs.Value.Select(diff => Abs(coordsSelector(diff))).Min();
        }
        
        private double? ComputeCurrentMaxDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // Skips nulls like Min: for {−2, null, 3} it returns 3.
            return _cachedPointDiffs.Value.Select(coordsSelector).Max();
        }

        private double? ComputeCurrentMaxAbsDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // For {−5, null, 3} this returns 5, whereas MaxDiff would return 3.
            return _cachedPointDiffs.Value.Select(diff => Abs(coordsSelector(diff))).Max();
        }

        private double? ComputeCurrentAverageDiff(Func<Vector3D?, double?> coordsSelector)
        {
            // Average also ignores nulls and divides by the count of non-null values: {−2, null,
            // 3} gives 1 / 2 = 0.5. It returns null if no values remain.
            return _cachedPointDiffs.Value.Select(coordsSelector).Average();
        }
    }
}
