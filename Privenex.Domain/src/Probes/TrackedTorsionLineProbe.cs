/*
 * Follows a torsion line probe across frames and derives twist angles, shear strain and distances
 * to the fixture. The base line probe supplies the reference and tracked end points, and this
 * class adds tracked inner points. Position updates read the inner points right after the base
 * class's slots in a shared position list and return the index that follows them. Each derived
 * value lives in a lazy cache that ResetCachedProperties clears and that DeepCloneFields carries
 * over to clones. Twist treats the point's signed distance from the reference line as a chord on a
 * circular section of the configured diameter. Shear strain is the end point's arc length divided
 * by its scaled distance from the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    internal class TrackedTorsionLineProbe : TrackedLineProbe, IComputedTorsionLineProbe, IScriptTorsionLineProbe
    {
        private readonly ComputedTorsionLineProbe _referenceTorsionLineProbe;
        private readonly UVector3D _towardsCameraDirection;
        private readonly Point3D?[] _trackedInnerPoints;
        /// <summary>
        /// Inner points passed through the motion remover for display, built lazily by
        /// GetDisplayInnerPoints; null means not yet built, and every position update sets it back
        /// to null.
        /// </summary>
        private Point3D?[] _displayInnerPoints;

        private TrackedTorsionLineProbe _previous;
        private readonly CachedValue<double?> _cachedTorsionStartTwistDegrees;
        private readonly CachedValue<double?> _cachedTorsionEndTwistDegrees;
        private readonly CachedValue<double?>[] _cachedTorsionInnerTwistsDegrees;
        private readonly CachedValue<double?> _cachedTorsionShearStrainPercent;
        private readonly CachedValue<double?> _cachedStartDistanceToFixture;
        private readonly CachedValue<double?> _cachedEndDistanceToFixture;
        private readonly CachedValue<double?>[] _cachedInnerDistancesToFixture;

        public override TrackedProbe Previous
        { 
            get => _previous;
            set
            {
                // Null is allowed, so a probe can have no predecessor; any other probe type is
                // rejected with an ArgumentException rather than failing at the cast.
                if (value != null && !(value is TrackedTorsionLineProbe))
                    throw new ArgumentException($"{nameof(TrackedTorsionLineProbe)} expected.");
                _previous = (TrackedTorsionLineProbe)value;
            }
        }

        public IReadOnlyList<Point3D?> ReferenceInnerPoints { get { return _referenceTorsionLineProbe.ReferenceInnerPoints; } }
        public IReadOnlyList<Point3D?> TrackedInnerPoints { get { return _trackedInnerPoints; } }

        double? IScriptTorsionLineProbe.TwistDegrees { get { return GetCurrentTorsionLineValueInternal(ComputedValueType.TwistDegrees); } }
        /// <summary>
        /// Returns the value computed for ComputedValueType.ShearStrainPercent.
        /// </summary>
        double? IScriptTorsionLineProbe.ShearStrainDegrees { get { return GetCurrentTorsionLineValueInternal(ComputedValueType.ShearStrainPercent); } }

        public TrackedTorsionLineProbe(ComputedTorsionLineProbe probe, UVector3D towardsCameraDirection)
            : base(probe)
        {
            _referenceTorsionLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            _towardsCameraDirection = towardsCameraDirection;
            // All per-inner-point arrays take the reference inner-point count and keep it for the
            // object's lifetime; the update, reset and clone loops rely on these lengths matching.
            _trackedInnerPoints = new Point3D?[probe.ReferenceInnerPoints.Count];

            _cachedTorsionStartTwistDegrees = new CachedValue<double?>(ComputeTorsionStartTwistDegrees);
            _cachedTorsionEndTwistDegrees = new CachedValue<double?>(ComputeTorsionEndTwistDegrees);
            _cachedTorsionInnerTwistsDegrees = new CachedValue<double?>[probe.ReferenceInnerPoints.Count];
            _cachedTorsionShearStrainPercent = new CachedValue<double?>(ComputeTorsionShearStrainPercent);
            _cachedStartDistanceToFixture = new CachedValue<double?>(ComputeStartDistanceToFixture);
            _cachedEndDistanceToFixture = new CachedValue<double?>(ComputeEndDistanceToFixture);
            _cachedInnerDistancesToFixture = new CachedValue<double?>[probe.ReferenceInnerPoints.Count];

            for (int innerPointIndex = 0; innerPointIndex < probe.ReferenceInnerPoints.Count; ++innerPointIndex)
            {
                // A fresh local per iteration gives each lambda its own index; capturing the loop
                // variable would tie every cache to the variable's final value.
                int id = innerPointIndex;
                _cachedTorsionInnerTwistsDegrees[innerPointIndex] = new CachedValue<double?>(() => ComputeTorsionInnerTwistDegrees(id));
                _cachedInnerDistancesToFixture[innerPointIndex] = new CachedValue<double?>(() => ComputeInnerDistanceToFixture(id));
            }
        }

        /// <summary>
        /// Half the configured circular sample diameter, e.g. a diameter of 10 gives a radius of 5;
        /// it bounds and scales the twist and shear computations.
        /// </summary>
        private double Radius { get { return (double)_referenceTorsionLineProbe.CircularSampleDiameter / 2; } }

        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);

            TrackedTorsionLineProbe clone = (TrackedTorsionLineProbe)deepClone;

            // The clone comes from CreateNewInstance, so its inner-point array already has the
            // same length and can be filled in place.
            Array.Copy(_trackedInnerPoints, clone._trackedInnerPoints, _trackedInnerPoints.Length);
            // ToArray gives the clone its own array; a null stays null, so the clone rebuilds its
            // display points on demand.
            clone._displayInnerPoints = _displayInnerPoints?.ToArray();

            // Results already computed are passed to the clone's caches through SetValueIfCached,
            // so the clone need not recompute them.
            clone._cachedTorsionStartTwistDegrees.SetValueIfCached(_cachedTorsionStartTwistDegrees);
            clone._cachedTorsionEndTwistDegrees.SetValueIfCached(_cachedTorsionEndTwistDegrees);
            clone._cachedTorsionShearStrainPercent.SetValueIfCached(_cachedTorsionShearStrainPercent);
            clone._cachedStartDistanceToFixture.SetValueIfCached(_cachedStartDistanceToFixture);
            clone._cachedEndDistanceToFixture.SetValueIfCached(_cachedEndDistanceToFixture);

            for (int innerPointIndex = 0; innerPointIndex < clone._cachedTorsionInnerTwistsDegrees.Length; ++innerPointIndex)
            { 
                clone._cachedTorsionInnerTwistsDegrees[innerPointIndex].SetValueIfCached(_cachedTorsionInnerTwistsDegrees[innerPointIndex]);
                clone._cachedInnerDistancesToFixture[innerPointIndex].SetValueIfCached(_cachedInnerDistancesToFixture[innerPointIndex]);
            }
        }

        /// <summary>
        /// The new instance shares the reference probe and camera direction; DeepCloneFields then
        /// copies the tracked state into it.
        /// </summary>
        protected override TrackedProbe CreateNewInstance()
        {
            return new TrackedTorsionLineProbe(_referenceTorsionLineProbe, _towardsCameraDirection);
        }

        /// <summary>
        /// Every twist, shear and fixture-distance cache is cleared, including each per-inner-point
        /// cache, so the next read recomputes from the current positions.
        /// </summary>
        internal protected override void ResetCachedProperties()
        {
            base.ResetCachedProperties();

            _cachedTorsionStartTwistDegrees.Reset();
            _cachedTorsionEndTwistDegrees.Reset();
            _cachedTorsionShearStrainPercent.Reset();
            _cachedStartDistanceToFixture.Reset();
            _cachedEndDistanceToFixture.Reset();
            foreach (var cachedValue in _cachedTorsionInnerTwistsDegrees)
                cachedValue.Reset();
            foreach (var cachedValue in _cachedInnerDistancesToFixture)
                cachedValue.Reset();
        }

        /// <summary>
        /// The base class takes its entries from the front of trackedPositions and returns the next
        /// free index. The inner points follow in order, e.g. base returns 2 with 3 inner points,
        /// so indexes 2, 3 and 4 are read and 5 is returned.
        /// </summary>
        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            int nextPositionIndex = base.UpdatePositionsImpl(trackedPositions, areComputationalObjectsCreated, arePositionsImported);

            for (int innerPointIndex = 0; innerPointIndex < _trackedInnerPoints.Length; ++innerPointIndex)
                _trackedInnerPoints[innerPointIndex] = trackedPositions[innerPointIndex + nextPositionIndex];
            // The old display points came from the previous positions, so they are dropped here
            // and rebuilt lazily.
            _displayInnerPoints = null;

            return nextPositionIndex + _trackedInnerPoints.Length;
        }

        /// <summary>
        /// The inner points are left unchanged here; the index is only moved past their slots so
        /// that the next consumer reads the correct entries.
        /// </summary>
        internal protected override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints, ICollection<int> clearIndexes)
        {
            if (movedPoints == null)
                throw new ArgumentNullException(nameof(movedPoints));

            int nextPointIndex = base.UpdateTrackerPoints(movedPoints, resetPoints, clearIndexes);

            return nextPointIndex + _trackedInnerPoints.Length;
        }

        public IReadOnlyList<Point3D?> GetDisplayInnerPoints()
        {
            // Display points are built only when a motion remover exists, they have not been built
            // yet, and at least one inner point is tracked; otherwise the raw tracked points are
            // returned.
            if (MotionRemover != null && _displayInnerPoints == null && TrackedInnerPoints.Any(pt => pt != null))
                _displayInnerPoints = TrackedInnerPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));

            return _displayInnerPoints ?? TrackedInnerPoints;
        }

        /// <summary>
        /// Base positions come first and the inner display points follow, matching the slot order
        /// used by UpdatePositionsImpl.
        /// </summary>
        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            foreach (var pt in base.EnumerateRawPositions())
                yield return pt;
            foreach (var pt in GetDisplayInnerPoints())
                yield return pt;
        }

        /// <summary>
        /// Torsion values are always reported as not averaged, whatever averaging flag is passed.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            return new ComputedValue { IsAveraged = false, Value = GetCurrentTorsionLineValueInternal(valueType) };
        }

        private double? GetCurrentTorsionLineValueInternal(ComputedValueType valueType)
        {
            // Ordinary line value types go to the base line computation; only the two
            // torsion-specific types are handled below.
            if (LineProbe.LineValueTypes(ReferenceLineProbe.StrainValuesSupported, ReferenceProbe.Is3D, ReferenceProbe.DerivativesComputed).Contains(valueType))
                return GetCurrentLineValueInternal(valueType);

            switch (valueType)
            {
                case ComputedValueType.TwistDegrees:
                    // The probe's reported twist is the twist at the tracked end point Pt1.
                    return _cachedTorsionEndTwistDegrees.Value;
                case ComputedValueType.ShearStrainPercent:
                    return _cachedTorsionShearStrainPercent.Value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, $"Output value type not supported for {Id} probe.");
            }
        }

        public ComputedValue GetStartPointTwistComputedValue()
        {
            return new ComputedValue { IsAveraged = false, Value = _cachedTorsionStartTwistDegrees.Value };
        }

        public ComputedValue[] GetInnerPointTwistsComputedValues()
        {
            var computedInnerPointsAngles = new ComputedValue[TrackedInnerPoints.Count];
            for (int innerPointIndex = 0; innerPointIndex < TrackedInnerPoints.Count; ++innerPointIndex)
                computedInnerPointsAngles[innerPointIndex] = new ComputedValue { IsAveraged = false, Value = _cachedTorsionInnerTwistsDegrees[innerPointIndex].Value };
            return computedInnerPointsAngles;
        }

        /// <summary>
        /// Null when there is no reference line or the point is farther from it than Radius.
        /// Otherwise the signed distance d is treated as a chord, and the angle is 2·asin(d / 2R).
        /// With R = 5 and d = 5, asin(0.5) = 30° gives 60°, and d = −5 gives −60°. Because |d| ≤ R,
        /// the result stays between −60° and 60°.
        /// </summary>
        private double? ComputeTorsionTwistDegrees(Point3D trackedPt)
        {
            if (ReferenceLine == null)
                return null;

            Line3D referenceLine = ReferenceLine.Value;
            var dist = referenceLine.GetDistanceToPoint(trackedPt);

            if (dist > Radius)
                return null;

            // The plane's normal is perpendicular to both the line direction and the camera
            // direction; its sign decides which side of the line counts as positive.
            Vector3D transversePlaneNormal = referenceLine.GetVector().Cross(_towardsCameraDirection.Vec3);
            // Offset from the point's projection on the reference line to the point itself, i.e.
            // the purely transverse displacement.
            Vector3D trackedPtTransversalProjection = trackedPt - referenceLine.GetProjectedPoint(trackedPt);

            if (trackedPtTransversalProjection.Dot(transversePlaneNormal) < 0) // rozhoduje, jestli je bod s danou vzdalenosti dist na zaporne strane os
                dist = -dist;

            return MathUtilities.RadToDeg(Math.Asin(dist / 2 / Radius) * 2);
        }

        private double? ComputeTorsionStartTwistDegrees()
        {
            var trackedLine = TrackedLine;
            // Start twist measures the tracked line's Pt0 against the reference line.
            return (trackedLine != null) ? ComputeTorsionTwistDegrees(trackedLine.Value.Pt0) : null;
        }

        private double? ComputeTorsionEndTwistDegrees()
        {
            var trackedLine = TrackedLine;
            return (trackedLine != null) ? ComputeTorsionTwistDegrees(trackedLine.Value.Pt1) : null;
        }

        private double? ComputeTorsionInnerTwistDegrees(int innerPointIndex)
        {
            // Null when the tracked line is missing or this inner point was not tracked.
            var trackedLine = TrackedLine;
            if (trackedLine == null)
                return null;
            var trackedInnerPoint = TrackedInnerPoints[innerPointIndex];
            if (trackedInnerPoint == null)
                return null;
            return ComputeTorsionTwistDegrees(trackedInnerPoint.Value);
        }

        private double? ComputeTorsionShearStrainPercent()
        {
            if (ReferenceLine == null)
                return null;

            var endTwistDegrees = _cachedTorsionEndTwistDegrees.Value; // reference line -> tracked line twist angle in degrees

            if (endTwistDegrees == null)
                return null;

            var aLength = ComputeDistanceToFixture(ReferenceLine.Value.Pt1); // matlab: lengthOfA

            if (aLength == null)
                return null;

            // Arc length on the section's rim for the end twist converted to radians, e.g. R = 5
            // and 60° gives about 5.236.
            var bLength = Radius * endTwistDegrees * (Math.PI / 180);

            if (bLength == null || aLength == null)
                return null;

            // Ratio of arc length to fixture distance as a percentage, e.g. 5.236 / 52.36 × 100 =
            // 10.
            var gamma = (double)bLength / aLength * 100;

            return gamma;
        }

        public ComputedValue GetStartPointDistanceToFixtureComputedValue()
        {
            return new ComputedValue { IsAveraged = false, Value = _cachedStartDistanceToFixture.Value };
        }

        public ComputedValue GetEndPointDistanceToFixtureComputedValue()
        {
            return new ComputedValue { IsAveraged = false, Value = _cachedEndDistanceToFixture.Value };
        }

        public ComputedValue[] GetInnerPointDistancesToFixtureComputedValues()
        {
            var computedInnerPointsDistances = new ComputedValue[TrackedInnerPoints.Count];
            for (int innerPointIndex = 0; innerPointIndex < TrackedInnerPoints.Count; ++innerPointIndex)
                computedInnerPointsDistances[innerPointIndex] = new ComputedValue { IsAveraged = false, Value = _cachedInnerDistancesToFixture[innerPointIndex].Value };
            return computedInnerPointsDistances;
        }

        private double? ComputeStartDistanceToFixture()
        {
            return (ReferenceLine != null) ? ComputeDistanceToFixture(ReferenceLine.Value.Pt0) : null;
        }

        private double? ComputeEndDistanceToFixture()
        {
            return (ReferenceLine != null) ? ComputeDistanceToFixture(ReferenceLine.Value.Pt1) : null;
        }

        /// <summary>
        /// Uses the reference position of the inner point, not its tracked position; the tracked
        /// line only needs to exist for the length scaling.
        /// </summary>
        private double? ComputeInnerDistanceToFixture(int innerPointIndex)
        {
            if (TrackedLine == null)
                return null;
            var referenceInnerPoint = ReferenceInnerPoints[innerPointIndex];
            if (referenceInnerPoint == null)
                return null;
            return ComputeDistanceToFixture(referenceInnerPoint.Value);
        }

        /// <summary>
        /// Distance along the reference line from Pt0, plus StartOffset, scaled by the current
        /// projected length over AdjustedL0. E.g. a point 20 from Pt0, an offset of 5, a projected
        /// length of 102 and an AdjustedL0 of 100 give 25 × 1.02 = 25.5. A null AdjustedL0 makes
        /// the ratio, and so the result, null.
        /// </summary>
        private double? ComputeDistanceToFixture(Point3D referencePt)
        {
            if (ReferenceLine == null || TrackedLine == null)
                return null;

            var normalizedReferenceLine = ReferenceLine.Value;
            // Projecting the tracked end points onto the reference line keeps only their axial
            // separation, so sideways movement does not change the ratio.
            var projectedRefLinePt0 = normalizedReferenceLine.GetProjectedPoint(TrackedLine.Value.Pt0);
            var projectedRefLinePt1 = normalizedReferenceLine.GetProjectedPoint(TrackedLine.Value.Pt1);
            var trackedRefLinePosition = projectedRefLinePt0.DistanceTo(projectedRefLinePt1);
            var lengthRatio = _referenceTorsionLineProbe.AdjustedL0 != null
                ? trackedRefLinePosition / (double)_referenceTorsionLineProbe.AdjustedL0
                : (double?)null;
            return (referencePt.DistanceTo(ReferenceLine.Value.Pt0) + (double)_referenceTorsionLineProbe.StartOffset) * lengthRatio;
        }

        /// <summary>
        /// Current length is the distance between the tracked end points' projections onto the
        /// reference line, which ignores transverse displacement. It is the same quantity that
        /// ComputeDistanceToFixture divides by AdjustedL0.
        /// </summary>
        protected override double? ComputeCurrentLength()
        {
            if (TrackedLine == null || ReferenceLine == null)
                return null;

            var normalizedReferenceLine = ReferenceLine.Value;
            var projectedRefLinePt0 = normalizedReferenceLine.GetProjectedPoint(TrackedLine.Value.Pt0);
            var projectedRefLinePt1 = normalizedReferenceLine.GetProjectedPoint(TrackedLine.Value.Pt1);
            var trackedRefLinePosition = projectedRefLinePt0.DistanceTo(projectedRefLinePt1);
            return trackedRefLinePosition;
        }
    }
}
