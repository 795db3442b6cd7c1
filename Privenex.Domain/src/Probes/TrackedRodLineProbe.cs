/*
 * Tracks a line of points along a rod and reports strain and length values in two stages. In the
 * first, linear stage, UpdatePositionsImpl stores the tracked positions, fits an axial line
 * through them, and projects the points onto it. It then fits current distances along that line
 * against reference distances, and the slope becomes a relative scale from which strain, true
 * strain, length and delta length are derived. Once that strain reaches the reference probe's
 * threshold, the probe snapshots raw positions and builds extreme-line points. It then makes the
 * prepared extreme-line object the active second stage and flags that tracker reset points must be
 * refreshed once. After the switch, nearly every value, point list and update is forwarded to that
 * object.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Scripts.Probes;
using CameraLibrary;
using GalriNor.Calibration;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Tracking;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using MathNet.Numerics.LinearAlgebra;
using MessagePack;

namespace Privenex.Domain.Probes
{
    [MessagePackObject, DataContract]
    internal class TrackedRodLineProbe : TrackedProbe, IComputedRodLineProbe, IScriptRodLineProbe
    {
        /// <summary>
        /// Reference definition; supplies the point count, L0, the linear strain threshold and the
        /// extreme-line geometry used at the stage switch.
        /// </summary>
        private readonly ComputedReference.ComputedRodLineProbe _referenceRodLineProbe;
        /// <summary>
        /// Linear-stage positions, sized once from the reference point count; updates overwrite
        /// entries in place, which is why cloning copies into the clone's own array.
        /// </summary>
        private readonly Point3D?[] _trackedPoints;
        /// <summary>
        /// Lazily filled cache of tracked points mapped back through MotionRemover; every linear
        /// update clears it so it is rebuilt from fresh positions.
        /// </summary>
        private Point3D?[] _displayPoints;
        private TrackedRodLineProbe _previous;

        /// <summary>
        /// Set at the stage switch and consumed by the next UpdateTrackerPoints call, which clears
        /// it.
        /// </summary>
        private bool _resetReferencePointsForStage2;

        /// <summary>
        /// Segment strains reported while still in the linear stage; length is one less than the
        /// point count.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        private readonly double?[] _firstStageSegmentStrainsPercent;

        /// <summary>
        /// Distance of each reference point's projection on the fitted reference axis, measured
        /// from the first projection; null when no value converter was given, empty when the
        /// reference fit failed.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        private readonly double?[] _referenceDistances;
        /// <summary>
        /// Second-stage probe prepared in the constructor; it becomes _extremeLine2 at the switch,
        /// so both fields then refer to the same instance.
        /// </summary>
        [Key("_extremeLineObject"), DataMember(Name = "_extremeLineObject", Order = 2)]
        private readonly TrackedExtremeLineProbe _extremeLineObject;

        /// <summary>
        /// Slope of current against reference distances, for example 1.02 for a rod stretched by
        /// 2%; null until a fit succeeds or when fewer than two distance pairs exist.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        private double? _globalScaleRelative;



        /// <summary>
        /// Null during the linear stage; its being non-null is what every stage check in this class
        /// tests.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        private TrackedExtremeLineProbe _extremeLine2;

        /// <summary>
        /// Display points captured just before the switch, so EnumerateRawPositions keeps returning
        /// linear-stage positions afterwards.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        private IReadOnlyList<Point3D?> _rawPositionsAtStageSwitch;

        public override bool IsDisposable => _extremeLineObject?.IsDisposable ?? false;

        public override TrackedProbe Previous
        {
            get => _previous;
            set
            {
                // Only null or another rod-line probe is accepted, so the cast below cannot fail.
                if (value != null && !(value is TrackedRodLineProbe))
                    throw new ArgumentException(nameof(TrackedRodLineProbe) + " expected");

                _previous = (TrackedRodLineProbe)value;
            }
        }


        /// <summary>
        /// After the switch the extreme line's points replace the linear-stage array.
        /// </summary>
        public IReadOnlyList<Point3D?> TrackedPoints => _extremeLine2?.TrackedPoints ?? _trackedPoints;

        [IgnoreMember, IgnoreDataMember]
        public bool IsLinearStage => _extremeLine2 == null;

        #region IScriptRodLineProbe

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.StrainPercent => GetCurrentRodLineValueInternal(ComputedValueType.StrainPercent);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.StrainPercent2X => GetCurrentRodLineValueInternal(ComputedValueType.StrainPercent2X);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.TrueStrainPercent => GetCurrentRodLineValueInternal(ComputedValueType.TrueStrainPercent);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.TrueStrainPercent2X => GetCurrentRodLineValueInternal(ComputedValueType.TrueStrainPercent2X);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.Length => GetCurrentRodLineValueInternal(ComputedValueType.Length);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.Length2X => GetCurrentRodLineValueInternal(ComputedValueType.Length2X);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.DeltaLength => GetCurrentRodLineValueInternal(ComputedValueType.DeltaLength);

        [IgnoreMember, IgnoreDataMember]
        double? IScriptRodLineProbe.DeltaLength2X => GetCurrentRodLineValueInternal(ComputedValueType.DeltaLength2X);

        [IgnoreMember, IgnoreDataMember]
        public int? MaxL0LineIndex => _extremeLine2?.MaxL0LineIndex;

        /// <summary>
        /// Same list as the script's SegmentStrainsPercent, so both interfaces see identical data.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        public IReadOnlyList<double?> SegmentValues => ((IScriptRodLineProbe)this).SegmentStrainsPercent;

        /// <summary>
        /// Falls back to the linear-stage array until the second stage exists.
        /// </summary>
        [IgnoreMember, IgnoreDataMember]
        IReadOnlyList<double?> IScriptRodLineProbe.SegmentStrainsPercent => _extremeLine2?.SegmentValues ?? _firstStageSegmentStrainsPercent;

        #endregion

        public TrackedRodLineProbe(ComputedReference.ComputedRodLineProbe probe,
            UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, IValueConverter valueConverterForTensileTracker)
            : base(probe)
        {
            _referenceRodLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));

            // With N reference points there are N - 1 segments between neighbours.
            int pointCount = probe.GetReferencePointCount(false);
            _trackedPoints = new Point3D?[pointCount];
            _firstStageSegmentStrainsPercent = new double?[pointCount - 1];

            // Computational objects exist only when a converter is passed; without them the
            // instance can store positions but cannot compute strain or switch stages.
            if (valueConverterForTensileTracker != null)
            {
                if (unifiedMinMaxValueProvider == null)
                    throw new ArgumentNullException(nameof(unifiedMinMaxValueProvider));

                _referenceDistances = ComputeReferenceDistances(probe);

                var extremeLineObject = _referenceRodLineProbe.CreateExtremeLineForNeverLosingPoints();
                _extremeLineObject = new TrackedExtremeLineProbe(extremeLineObject, unifiedMinMaxValueProvider, valueConverterForTensileTracker);
            }
        }

        /// <summary>
        /// Fits an axial line through the reference points, projects each onto it and asks
        /// TrackedCrackProbe.GetDistancesFromPoint for the distances from the first projection. An
        /// empty result makes TryComputeGlobalScaleRelative return null on every update, so the
        /// probe then never leaves the linear stage.
        /// </summary>
        private static double?[] ComputeReferenceDistances(ComputedReference.ComputedRodLineProbe probe)
        {
            var referencePoints = probe.CreateReferencePoints();
            var fitLineNullable = TryFitAxialLine(referencePoints);
            if (!fitLineNullable.HasValue)
                return Array.Empty<double?>();
            var fitLine = fitLineNullable.Value;

            var intersections = GetPointProjections(fitLine, referencePoints, null);
            var intersection0 = intersections[0];
            // Distances are measured from point 0, so a missing first projection leaves no origin.
            if (!intersection0.HasValue)
                return Array.Empty<double?>();

            var distances = TrackedCrackProbe.GetDistancesFromPoint(intersection0.Value, intersections, null);
            return distances;
        }

        /// <summary>
        /// Copies tracked, display and scale state into a clone from CreateNewInstance. That clone
        /// was built without a converter, so its _referenceDistances is normally null and the
        /// distance copy is skipped.
        /// </summary>
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);

            var cloneRodLineProbe = (TrackedRodLineProbe)deepClone;
            Array.Copy(_trackedPoints, cloneRodLineProbe._trackedPoints, _trackedPoints.Length);
            cloneRodLineProbe._displayPoints = _displayPoints?.ToArray();
            cloneRodLineProbe._globalScaleRelative = _globalScaleRelative;
            if (_extremeLine2 == null)
            {
                if (_referenceDistances != null && cloneRodLineProbe._referenceDistances != null)
                {
                    Array.Copy(_referenceDistances, cloneRodLineProbe._referenceDistances, _referenceDistances.Length);
                }
            }
            else
            {
                // The clone may already hold a second-stage object; it is disposed before being
                // replaced by a deep copy of this one.
                cloneRodLineProbe._extremeLine2?.Dispose();
                cloneRodLineProbe._extremeLine2 = (TrackedExtremeLineProbe)_extremeLine2.CreateDeepCopy();
            }
        }

        protected override TrackedProbe CreateNewInstance()
        {
            // Passing a null converter means the new instance has neither reference distances nor
            // an extreme-line object, so UpdatePositionsImpl throws on it when computation is
            // requested.
            return new TrackedRodLineProbe(_referenceRodLineProbe, _extremeLineObject?.UnifiedMinMaxValueProvider, null);
        }

        /// <summary>
        /// Stores a snapshot array of the segment values under this probe's StrainPercent id, only
        /// when the reference probe computes StrainPercent.
        /// </summary>
        public void CopyExtendedValues(IDictionary<ProbeValueId, double?[]> extendedValues)
        {
            // IScriptRodLineProbe.SegmentStrainsPercent= IComputedRodLineProbe.SegmentValues
            if (ReferenceProbe.ComputedValueTypes.Contains(ComputedValueType.StrainPercent) && SegmentValues != null)
            {
                var segmentStrainsId = new ProbeValueId(Id, ComputedValueType.StrainPercent);
                extendedValues[segmentStrainsId] = SegmentValues.ToArray();
            }
        }

        /// <summary>
        /// Before the switch, tracked points are inverse-transformed through MotionRemover and
        /// cached. The cache is filled only when at least one point is valid; otherwise the tracked
        /// points themselves are returned.
        /// </summary>
        public IReadOnlyList<Point3D?> GetDisplayPoints()
        {
            if (_extremeLine2 != null)
                return _extremeLine2.GetDisplayPoints();

            if (MotionRemover != null && _displayPoints == null)
            {
                if (TrackedPoints.Any(pt => pt.HasValue))
                {
                    _displayPoints = TrackedPoints.ConvertAllToArray(
                        pt => MotionRemover.InverseTransform(pt), null);
                }
            }

            return _displayPoints ?? TrackedPoints;
        }

        protected internal override void ResetCachedProperties()
        {
            _extremeLine2?.ResetCachedProperties();
        }

        /// <summary>
        /// Returns the number of points handled. In the linear stage, trackedPositions must hold at
        /// least as many entries as the reference point count, since they are copied index by
        /// index.
        /// </summary>
        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions,
            bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            if (_extremeLine2 == null)
            {
                for (int index = 0; index < _trackedPoints.Length; index++)
                {
                    _trackedPoints[index] = trackedPositions[index];
                }

                _displayPoints = null;

                // Without computational objects the call only records positions, as for imported
                // or cloned data.
                if (!areComputationalObjectsCreated)
                {
                    return _trackedPoints.Length;
                }

                if (_referenceDistances == null)
                    throw new InvalidOperationException($"{this} cannot be used for tracked position updates as " +
                        $"computational objects had not been created in the constructor. This means the objects had only been cloned and not created for computation." );

                // The fitted segment comes back non-null exactly when the scale does, so both are
                // available or both missing.
                _globalScaleRelative =
                    TryComputeGlobalScaleRelative(_referenceDistances, TrackedPoints, out Line3D? fittedSegment);

                // LINEAR STRAIN
                var strainPercent = ComputeGlobalStrainPercent();
                // A null strain makes this comparison false, but the fittedSegment check below
                // then returns. For example, scale 1.03 gives 3%, which with a 2% threshold passes
                // on to the switch.
                if (strainPercent < (double)_referenceRodLineProbe.LinearStrainThresholdPercent)
                    return _trackedPoints.Length; // still in linear stage - nothing more to do

                if (!fittedSegment.HasValue) // not all segment points are valid - still in linear stage - nothing more to do
                    return _trackedPoints.Length;

                if(_extremeLineObject == null)
                    throw new InvalidOperationException($"{this} cannot be used for tracked position updates as " +
                        $"computational objects had not been created in the constructor. This means the objects had only been cloned and not created for computation.");
                if(!_globalScaleRelative.HasValue)
                    throw new InvalidOperationException("Logic error - global scale must be specified.");
                
                // Taken while _extremeLine2 is still null, so GetDisplayPoints uses the
                // linear-stage path.
                _rawPositionsAtStageSwitch = GetDisplayPoints(); // Raw positions == not rotated by current MotionRemover!!!
                // The incoming positions are replaced by extreme-line points built from the
                // current scale and segment, so the second stage receives them in this same call.
                trackedPositions = _referenceRodLineProbe.CreateExtremeLinePointsForStrain(_globalScaleRelative.Value, fittedSegment.Value);
                _extremeLine2 = _extremeLineObject;
                _resetReferencePointsForStage2 = true;
            }

            // The linear stage returns before this point; from the switch onward a timestamp is
            // required.
            var valueTimeStamp = TimeStampSeconds ?? throw new InvalidOperationException("Timestamp must be set.");
            // EXTREME LINE  
            return _extremeLine2.UpdatePositions(valueTimeStamp, trackedPositions, MotionRemover, areComputationalObjectsCreated,
                arePositionsImported);
        }


        /// <summary>
        /// On the first call after the switch, the extreme line's points are written into
        /// resetPoints, which must be large enough for them, and the flag is cleared. Later calls
        /// forward to the second stage, and the linear stage reports the point count.
        /// </summary>
        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints,
            IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes)
        {
            // When exiting elastic stage, we want to refresh reset points because it was not possible to update tracker paths in current frame otherwise.
            // MovedPoints will be still null!!!
            // Drawback: If the just enough strain occurs in 'last' frame in very small time,
            // we may miss the next point information in current path in video - as driving of tracking will be suspended by mechanical system.
            // However, we should not loose the crack path that will be used for the final test results.
            if (_resetReferencePointsForStage2)
            {
                if (_extremeLine2 == null)
                    throw new InvalidOperationException("When changing to stage 2, ExtremeLine must be already set.");
                var currentSegments = _extremeLine2.TrackedPoints;
                for (int i = 0; i < currentSegments.Count; i++)
                {
                    resetPoints[i] = currentSegments[i];
                }

                _resetReferencePointsForStage2 = false;
                return currentSegments.Count;
            }

            return _extremeLine2?.UpdateTrackerPoints(movedPoints, resetPoints, clearIndexes) ?? _trackedPoints.Length;
        }

        protected override void CommitLastUpdateImpl()
        {
            _extremeLine2?.CommitLastUpdate();
        }

        public Range2D GetValueRange(MapScaleRangeType scaleType)
        {
            // Before the switch a default zero-based range stands in for the extreme line's range.
            return _extremeLine2?.GetValueRange(scaleType) ?? MapScaleModifier.GetDefaultZeroBasedMinimalRange(); ;
        }

        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            // The pre-switch snapshot takes precedence, so raw positions stay those of the linear
            // stage.
            return _rawPositionsAtStageSwitch ?? GetDisplayPoints(); // Raw positions == not rotated by current MotionRemover!!!
        }

        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            return new ComputedValue
            {
                IsAveraged = IsLinearStage,
                Value = GetCurrentRodLineValueInternal(valueType),
            };
        }

        /// <summary>
        /// In the linear stage, the 2X strain types return the same global strain as the plain
        /// ones, while the 2X length types double the result. Any other type throws there. After
        /// the switch, every type is answered by the extreme line.
        /// </summary>
        private double? GetCurrentRodLineValueInternal(ComputedValueType valueType)
        {
            switch (valueType)
            {
                case ComputedValueType.StrainPercent:
                    if (_extremeLine2 == null)
                        return ComputeGlobalStrainPercent();
                    break;
                case ComputedValueType.StrainPercent2X:
                    if (_extremeLine2 == null)
                        return ComputeGlobalStrainPercent();
                    break;
                case ComputedValueType.TrueStrainPercent:
                    if (_extremeLine2 == null)
                        return ComputeGlobalTrueStrainPercent();
                    break;
                case ComputedValueType.TrueStrainPercent2X:
                    if (_extremeLine2 == null)
                        return ComputeGlobalTrueStrainPercent();
                    break;
                case ComputedValueType.Length:
                    if (_extremeLine2 == null)
                        return this.ComputeGlobalLength();
                    break;
                case ComputedValueType.Length2X:
                    if (_extremeLine2 == null)
                    {
                        const double factor = 2.0;
                        var globalLength = this.ComputeGlobalLength();
                        // For example, L0 = 50 and scale 1.02 give 51, so Length2X is 102.
                        return globalLength == null ? null : factor * globalLength;
                    }
                    break;
                case ComputedValueType.DeltaLength:
                    if (_extremeLine2 == null)
                        return ComputeGlobalDeltaLength();
                    break;
                case ComputedValueType.DeltaLength2X:
                    if (_extremeLine2 == null)
                    {
                        const double factor = 2.0;
                        var globalDeltaLength = this.ComputeGlobalDeltaLength();
                        return globalDeltaLength == null ? null : factor * globalDeltaLength;
                    }
                    break;
            }

            // Reached for a second-stage probe or for a type without a linear-stage case.
            if(_extremeLine2 == null)
                throw new NotSupportedException($"{valueType} is not supported for linear stage.");
            return _extremeLine2.GetCurrentExtremeLineValueInternal(valueType, true);
        }

        private double? ComputeGlobalStrainPercent()
        {
            // Null scale propagates to null; scale 1.025 gives 2.5%.
            return (_globalScaleRelative - 1) * 100;
        }

        private double? ComputeGlobalTrueStrainPercent()
        {
            // Logarithmic strain: scale 1.025 gives ln(1.025) * 100, about 2.47%.
            return _globalScaleRelative == null ? null : (double?)Math.Log((double)_globalScaleRelative)  * 100;
        }

        private double? ComputeGlobalLength()
        {
            // The cast throws if the reference L0 is null.
            var l0 = (double)_referenceRodLineProbe.L0;

            var globalScale = _globalScaleRelative;
            if (globalScale == null)
                return null;

            // L0 = 50 with scale 1.02 gives 51.
            return l0 * globalScale;
        }

        private double? ComputeGlobalDeltaLength()
        {
            var length = ComputeGlobalLength();
            var l0 = (double)_referenceRodLineProbe.L0;
            // Continuing the example, 51 - 50 gives a delta of 1.
            return length == null ? null : length - l0;
        }

        /// <summary>
        /// Returns null with no segment when there are fewer than two reference distances, no axial
        /// fit, or fewer than two valid projections or distance pairs. Otherwise it fits the
        /// current distances along the freshly fitted line against the reference distances, index
        /// by index, and returns the slope.
        /// </summary>
        private static double? TryComputeGlobalScaleRelative(IReadOnlyList<double?> referenceDistances,
            IReadOnlyList<Point3D?> trackedPoints, out Line3D? validFittedSegment)
        {
            // Null here means the constructor ran without a converter, unlike an empty array from
            // a failed reference fit.
            if (referenceDistances == null)
                throw new InvalidOperationException($"Object has not been created for global scale computation.");

            if (referenceDistances.Count < 2)
            {
                validFittedSegment = null;
                return null;
            }

            var fittedLine = TryFitAxialLine(trackedPoints);
            if (fittedLine == null)
            {
                validFittedSegment = null;
                return null;
            }

            var line = fittedLine.Value;


            var intersections = GetPointProjections(line, trackedPoints, null);

            int validIndex0 = Array.FindIndex(intersections, pt => pt.HasValue);
            if (validIndex0 < 0)
            {
                validFittedSegment = null;
                return null;
            }

            var intersection0 = intersections[validIndex0];
            int validIndexN = Array.FindLastIndex(intersections, pt => pt.HasValue);
            // A single valid projection cannot span a segment or give a distance.
            if (validIndexN == validIndex0)
            {
                validFittedSegment = null;
                return null;
            }

            var intersectionN = intersections[validIndexN];

            // Current distances are measured from the first valid projection, not necessarily
            // point 0; an offset in origin shifts only the intercept, not the slope.
            var distances = TrackedCrackProbe.GetDistancesFromPoint(intersection0.Value, intersections, null);

            var pairedReferenceDistances = new List<double>(distances.Length);
            var pairedCurrentDistances = new List<double>(distances.Length);

            for (int i = 0; i < distances.Length; i++)
            {
                var reference = referenceDistances[i];
                var current = distances[i];
                // Pairs are formed only where both the reference and current distance exist, so
                // gaps from lost points are skipped.
                if (reference != null && current != null)
                {
                    pairedReferenceDistances.Add((double)reference);
                    pairedCurrentDistances.Add((double)current);
                }
            }

            if (pairedReferenceDistances.Count < 2)
            {
                validFittedSegment = null;
                return null; // not enough points
            }

            // For a straight-line fit, reference distances [0, 10, 20] and current distances [0.5,
            // 10.7, 20.9] give slope 1.02, that is 2% strain; the intercept is not used.
            var (intercept, slope) = LinearRegression.Fit(pairedReferenceDistances, pairedCurrentDistances);
            var scale = slope;

            // The segment spans the first to last valid projection and later positions the
            // extreme-line points.
            validFittedSegment = new Line3D(intersection0.Value, intersectionN.Value);
            return (double)scale;
        }

        /// <summary>
        /// Writes projections into the given array, or a new one sized to the input; missing points
        /// stay null at the same index so indexes keep matching.
        /// </summary>
        private static Point3D?[] GetPointProjections(Line3D line, IReadOnlyList<Point3D?> nullablePts,
            Point3D?[] intersections = null)
        {
            if (intersections == null)
                intersections = new Point3D?[nullablePts.Count];
            for (int i = 0; i < nullablePts.Count; i++)
            {
                var ptNullable = nullablePts[i];
                intersections[i] = ptNullable.HasValue ? line.GetProjectedPoint(ptNullable.Value) : null;
            }

            return intersections;
        }


        /// <summary>
        /// Fits a 3D line through the valid points only; fewer than two valid points, or a null fit
        /// result, yield null.
        /// </summary>
        private static Line3D? TryFitAxialLine(IReadOnlyList<Point3D?> nullablePts)
        {
            var validPts = new List<Point3D>(nullablePts.Count);
            for (int i = 0; i < nullablePts.Count; i++)
            {
                var ptNullable = nullablePts[i];
                if (ptNullable.HasValue)
                    validPts.Add(ptNullable.Value);
            }

            if (validPts.Count < 2)
                return null;

            return OrthogonalRegression.Fit3D(validPts)?.ToLine3D(1d);
        }

        protected override void Dispose(bool disposing)
        {
            // After the switch _extremeLineObject is the same instance as _extremeLine2, so this
            // covers the active second stage too.
            if (disposing)
                _extremeLineObject?.Dispose();
            base.Dispose(disposing);
        }
    }
}
