/*
 * Tracks an extreme-line probe over successive position updates. Each update can pass the raw
 * tracked points through a tensile tracker that predicts and corrects them. The corrected points
 * are stored and fed to two data holders: one built from the reference probe, the other from an
 * adapter over it with factor 2. They also go to a per-segment strain holder. Value queries choose
 * one holder depending on whether the type is listed in IsA10Value, then return averaged or
 * maximum figures. Display points come lazily from the motion remover and stay cached until the
 * next update, and commits are forwarded to both holders.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using GalriNor.Types.Geometry.Lines;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Tracking.TensileTracker;

namespace Privenex.Domain.Probes
{
    class TrackedExtremeLineProbe : TrackedProbe, IComputedExtremeLineProbe, IScriptExtremeLineProbe
    {
        private readonly SegmentStrainData _segmentStrainData;
        private readonly ComputedExtremeLineProbe _referenceExtremeLineProbe;
        /// <summary>
        /// One slot per reference point, sized once in the constructor; a slot holds null while
        /// that point has no position.
        /// </summary>
        private readonly Point3D?[] _trackedPoints;
        /// <summary>
        /// Null means the display points have not been computed since the last update;
        /// GetDisplayPoints fills it and UpdatePositionsImpl clears it.
        /// </summary>
        Point3D?[] _displayPoints;
        private readonly TrackedExtremeLineProbeData _data;
        /// <summary>
        /// Serves every value type for which IsA10Value returns true; all other types read from
        /// _data.
        /// </summary>
        private readonly TrackedExtremeLineProbeData _data2X;
        /// <summary>
        /// Null when no converter was given or when TryCreateTensileTracker returned null;
        /// instances made by CreateNewInstance always have null here.
        /// </summary>
        private readonly ITensileTracker? _tensileTracker;

        private TrackedExtremeLineProbe? _previous;


        public IReadOnlyList<Point3D?> ReferencePoints => _referenceExtremeLineProbe.ReferencePoints;
        public IReadOnlyList<Point3D?> TrackedPoints => _trackedPoints;
        public IReadOnlyList<Line3D?> TrackedL0Lines => _data.TrackedL0Lines;
        public IReadOnlyList<Line3D?> TrackedL0Lines2X => _data2X.TrackedL0Lines;


        /// <summary>
        /// Goes through the explicit interface member, so both names return
        /// _segmentStrainData.Values.
        /// </summary>
        public IReadOnlyList<double?> SegmentValues => ((IScriptExtremeLineProbe)this).SegmentStrainsPercent;
        IReadOnlyList<double?> IScriptExtremeLineProbe.SegmentStrainsPercent => _segmentStrainData.Values;
        /// <summary>
        /// Script properties pass ignoreAveraging as false, so they report the averaged figure
        /// whenever the selected holder has ValuesAveraged set.
        /// </summary>
        double? IScriptExtremeLineProbe.StrainPercent => GetCurrentExtremeLineValueInternal(ComputedValueType.StrainPercent, false);
        double? IScriptExtremeLineProbe.StrainPercent2X => GetCurrentExtremeLineValueInternal(ComputedValueType.StrainPercent2X, false);
        double? IScriptExtremeLineProbe.TrueStrainPercent => GetCurrentExtremeLineValueInternal(ComputedValueType.TrueStrainPercent, false);
        double? IScriptExtremeLineProbe.TrueStrainPercent2X => GetCurrentExtremeLineValueInternal(ComputedValueType.TrueStrainPercent2X, false);
        double? IScriptExtremeLineProbe.Length => GetCurrentExtremeLineValueInternal(ComputedValueType.Length, false);
        double? IScriptExtremeLineProbe.Length2X => GetCurrentExtremeLineValueInternal(ComputedValueType.Length2X, false);
        double? IScriptExtremeLineProbe.DeltaLength => GetCurrentExtremeLineValueInternal(ComputedValueType.DeltaLength, false);
        double? IScriptExtremeLineProbe.DeltaLength2X => GetCurrentExtremeLineValueInternal(ComputedValueType.DeltaLength2X, false);
        public int? MaxL0LineIndex => _data.MaxL0LineIndex;
        public bool TrackingStopped => _data.TrackingStopped;

        public TrackedExtremeLineProbe(
            ComputedExtremeLineProbe probe,
            UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
            IValueConverter? valueConverterForTensileTracker) : base(probe)
        {
            _referenceExtremeLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            UnifiedMinMaxValueProvider = unifiedMinMaxValueProvider ?? throw new ArgumentNullException(nameof(unifiedMinMaxValueProvider));

            // UpdatePositionsImpl copies exactly this many entries from the incoming list, so that
            // list must hold at least this many points.
            _trackedPoints = new Point3D?[probe.GetReferencePointCount(false)];
            _data = new TrackedExtremeLineProbeData(probe);
            // For example, Length is read from _data while Length2X is read from this holder.
            _data2X = new TrackedExtremeLineProbeData(new ExtremeLineProbeAdapter(probe, 2));
            _segmentStrainData = new SegmentStrainData(unifiedMinMaxValueProvider, probe);

            _tensileTracker = valueConverterForTensileTracker != null ? probe.TryCreateTensileTracker(valueConverterForTensileTracker) : null;
        }

        public UnifiedMinMaxValueProvider UnifiedMinMaxValueProvider { get; }
        public override TrackedProbe? Previous
        {
            get => _previous;
            set
            {
                // Null is accepted to clear the link, but any other tracked probe type is rejected
                // here rather than failing in the cast below.
                if (value != null && value is not TrackedExtremeLineProbe)
                {
                    throw new ArgumentException($"{nameof(TrackedExtremeLineProbe)} expected");
                }
                _previous = (TrackedExtremeLineProbe?)value;
            }
        }

        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);
            var cloned = (TrackedExtremeLineProbe)deepClone;

            // Copies into the clone's existing array, which must be at least as long as this one
            // because the field is readonly and cannot be replaced.
            Array.Copy(_trackedPoints, cloned._trackedPoints, _trackedPoints.Length);
            // The clone gets its own cache array; a null cache stays null, so the clone recomputes
            // on demand.
            cloned._displayPoints = _displayPoints?.ToArray();

            _data.DeepCloneFields(cloned._data);
            _data2X.DeepCloneFields(cloned._data2X);
            _segmentStrainData.CloneFields(cloned._segmentStrainData);
        }

        protected override TrackedProbe CreateNewInstance()
        {
            // Passing a null converter leaves the new instance without a tensile tracker; state is
            // transferred afterwards by DeepCloneFields.
            return new TrackedExtremeLineProbe(_referenceExtremeLineProbe, UnifiedMinMaxValueProvider, null);
        }

        // If MotionRemover is used, the display points are re-calculated on-demand.
        // The result is buffered till the next update.
        public IReadOnlyList<Point3D?> GetDisplayPoints()
        {
            // Without a motion remover the tracked points are returned directly, and an existing
            // cache is reused as is.
            if(MotionRemover is not null &&_displayPoints is null)
            {
                // When every point is null the cache stays null and TrackedPoints is returned, so
                // this check runs again on the next call.
                if(TrackedPoints.Any(pt => pt.HasValue))  // skip unnecessary work if tracking not started yet
                {
                    _displayPoints = TrackedPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
                }
            }

            return _displayPoints ?? TrackedPoints;
        }

        public void CopyExtendedValues(IDictionary<ProbeValueId, double?[]> extendedValues)
        {
            // Only probes whose reference outputs StrainPercent export segment values; the entry
            // keyed by Id and StrainPercent is overwritten with a fresh array.
            if (ReferenceProbe.ComputedValueTypes.Contains(ComputedValueType.StrainPercent))
            {
                var segmentValues = SegmentValues;

                if (segmentValues != null)
                {
                    var valueId = new ProbeValueId(Id, ComputedValueType.StrainPercent);
                    extendedValues[valueId] = segmentValues.ToArray();
                }
            }
        }

        /// <summary>
        /// Only the two holders are reset here; the display cache is cleared by UpdatePositionsImpl
        /// instead.
        /// </summary>
        protected internal override void ResetCachedProperties()
        {
            _data.ResetCachedProperties();
            _data2X.ResetCachedProperties();
        }

        protected override int UpdatePositionsImpl(
            IReadOnlyList<Point3D?> trackedPositions,
            bool areComputationalObjectsCreated,
            bool arePositionsImported)
        {
            if (TimeStampSeconds == null)
            {
                throw new InvalidOperationException("Timestamp must be set.");
            }

            IReadOnlyList<Point3D?> correctedPoints;
            // Imported positions bypass prediction and are stored exactly as given.
            if (_tensileTracker != null && !arePositionsImported)
            {
                _tensileTracker.PredictPositions(TimeStampSeconds.Value, trackedPositions);
                correctedPoints = _tensileTracker.CorrectedPoints;
            }
            else
            {
                correctedPoints = trackedPositions;
            }

            for (int i = 0; i < _trackedPoints.Length; ++i)
            {
                // Fills the probe's own array element by element; a corrected list shorter than
                // the array makes this indexing throw.
                _trackedPoints[i] = correctedPoints[i];
            }

            // Invalidates the display cache so the next GetDisplayPoints call recomputes from the
            // new points.
            _displayPoints = null;

            // Both holders receive the same corrected points and differ only in the probe they
            // were built from.
            _data.UpdateTrackedPositions(correctedPoints);
            _data2X.UpdateTrackedPositions(correctedPoints);

            // Segment strains are computed from the stored array, so they reflect the tensile
            // correction when a tracker exists.
            _segmentStrainData.Compute(_trackedPoints);

            // Returns the slot count regardless of how many points are non-null.
            return _trackedPoints.Length;
        }

        public Range2D GetValueRange(MapScaleRangeType scaleType) => _segmentStrainData.GetValueRange(scaleType);

        /// <summary>
        /// Only asks the tensile tracker for points to reset, passing it resetPoints; clearIndexes
        /// is not touched, and movedPoints is only checked for null.
        /// </summary>
        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints, ICollection<int> clearIndexes)
        {
            if (movedPoints is null)
            {
                throw new ArgumentNullException(nameof(movedPoints));
            }

            if (_tensileTracker != null)
            {
                _tensileTracker.GetPointsToReset(resetPoints);
            }

            // Setting of a trackedPoints is not required here, because there is no need to keep a track of them.
            // Moreover, it would be harmful because it would obstruct automatic estimation of trajectory and it would
            // cause some auxiliary points to be labeled as "tracked" despite not being processed by "ProcessCommand" method.

            return _trackedPoints.Length;
        }

        /// <summary>
        /// Commits go to both holders; the segment strain data and the tracked points have no
        /// separate commit step.
        /// </summary>
        protected override void CommitLastUpdateImpl()
        {
            _data.CommitLastUpdate();
            _data2X.CommitLastUpdate();
        }

        // If any additional value types are introduced which are NOT A10 values, keep them separate and decide in this method.
        private static bool IsA10Value(ComputedValueType valueType) => valueType switch
        {
            ComputedValueType.StrainPercent2X => true,
            ComputedValueType.TrueStrainPercent2X => true,
            ComputedValueType.Length2X => true,
            ComputedValueType.DeltaLength2X => true,
            ComputedValueType.AverageStrainPercent2X => true,
            ComputedValueType.AverageTrueStrainPercent2X => true,
            ComputedValueType.AverageLength2X => true,
            ComputedValueType.AverageDeltaLength2X => true,
            ComputedValueType.ActiveSegmentIndex2X => true,
            _ => false
        };

        /// <summary>
        /// Returns display points, so positions are motion-removed whenever a remover is set.
        /// </summary>
        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            return GetDisplayPoints();
        }

        /// <summary>
        /// IsAveraged is true only when the type can be averaged for this probe type, the selected
        /// holder is averaged, and averaging is not ignored.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            var data = IsA10Value(valueType) ? _data2X : _data;

            return new ComputedValue
            {
                IsAveraged = Probe.CanValueTypeBeAveraged(Type, valueType) && data.ValuesAveraged && !ignoreAveragingIfAny,
                Value = GetCurrentExtremeLineValueInternal(valueType, ignoreAveragingIfAny),
            };
        }

        // Ignores zero/no_zero reference thus also for Length and ActiveSegment gets on segmented probes (e.g. MPCV) 
        // returns L_noZero and no_zero_index (even tracking point hasn't arrived at zero/noZero yet). The only controller 
        // of this quirk/by design is probably ignoreAveraging from GetCurrentValue, which is aware of referenceFlags.
        internal double? GetCurrentExtremeLineValueInternal(ComputedValueType valueType, bool ignoreAveraging)
        {
            var data = IsA10Value(valueType) ? _data2X : _data;      // Select Probe A6 or Probe A10
            // Only the plain types depend on this flag; the Average types always read the
            // averages.
            bool valuesAveraged = data.ValuesAveraged && !ignoreAveraging;

            // For example, StrainPercent with ValuesAveraged true returns AverageStrainPercent,
            // but with ignoreAveraging true it returns MaxStrainPercent. Non-averaged DeltaLength
            // uses DeltaMaxLength, the index types widen an int index to double? or give null, and
            // any other type throws.
            return valueType switch
            {
                ComputedValueType.StrainPercent => valuesAveraged ? data.AverageStrainPercent : data.MaxStrainPercent,
                ComputedValueType.StrainPercent2X => valuesAveraged ? data.AverageStrainPercent : data.MaxStrainPercent,
                ComputedValueType.TrueStrainPercent => valuesAveraged ? data.AverageTrueStrainPercent : data.MaxTrueStrainPercent,
                ComputedValueType.TrueStrainPercent2X => valuesAveraged ? data.AverageTrueStrainPercent : data.MaxTrueStrainPercent,
                ComputedValueType.Length => valuesAveraged ? data.AverageLength : data.MaxLength,
                ComputedValueType.Length2X => valuesAveraged ? data.AverageLength : data.MaxLength,
                ComputedValueType.DeltaLength => valuesAveraged ? data.AverageDeltaLength : data.DeltaMaxLength,
                ComputedValueType.DeltaLength2X => valuesAveraged ? data.AverageDeltaLength : data.DeltaMaxLength,
                ComputedValueType.AverageStrainPercent => data.AverageStrainPercent,
                ComputedValueType.AverageStrainPercent2X => data.AverageStrainPercent,
                ComputedValueType.AverageTrueStrainPercent => data.AverageTrueStrainPercent,
                ComputedValueType.AverageTrueStrainPercent2X => data.AverageTrueStrainPercent,
                ComputedValueType.AverageLength => data.AverageLength,
                ComputedValueType.AverageLength2X => data.AverageLength,
                ComputedValueType.AverageDeltaLength => data.AverageDeltaLength,
                ComputedValueType.AverageDeltaLength2X => data.AverageDeltaLength,
                ComputedValueType.ActiveSegmentIndex => data.MaxL0LineIndex is int x ? x : null,
                ComputedValueType.ActiveSegmentIndex2X => data.MaxL0LineIndex is int x ? x : null,
                _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType, $"Output value type not supported for {Id} probe."),
            };
        }

    }
}
