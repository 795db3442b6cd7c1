/*
 * Tracks a bend line probe from frame to frame: the two line endpoints handled by the base class,
 * plus a fixed number of inner points read from the same flat list of tracked positions. After
 * each position update, the inner points are copied and the display cache is dropped. Strain,
 * deflection, curvature and radius segment data are then recomputed, and a smooth interpolating
 * curve is passed in only when the reference probe uses the SmoothCurve method. The natural curve
 * and the maximum deflection are computed lazily, cleared by ResetCachedProperties, and copied to
 * deep clones only if already computed. The reference probe's colored segment type picks which
 * segment data set supplies segment values and value ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Common.CurveFitting;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    internal class TrackedBendLineProbe : TrackedLineProbe, IComputedBendLineProbe, IScriptBendLineProbe
    {
        private readonly SegmentStrainData _segmentStrainData;
        private readonly SegmentDeflectionData _segmentDeflectionData;

        private readonly SegmentCurvatureData _segmentCurvatureXyData; // for 2D and 3D probes
        /// <summary>
        /// Null when the reference probe is not 3D, which is why every use of the Xz and Yz data
        /// below goes through the null-conditional operator.
        /// </summary>
        private readonly SegmentCurvatureData _segmentCurvatureXzData; // for 3D probes only
        private readonly SegmentCurvatureData _segmentCurvatureYzData; // for 3D probes only
        private readonly SegmentRadiusData _segmentRadiusXyData; // for 2D and 3D probes
        private readonly SegmentRadiusData _segmentRadiusXzData; // for 3D probes only
        private readonly SegmentRadiusData _segmentRadiusYzData; // for 3D probes only
        private readonly SegmentRadiusData _segmentAbsoluteRadiusXyData; // for 2D and 3D probes
        private readonly SegmentRadiusData _segmentAbsoluteRadiusXzData; // for 3D probes only
        private readonly SegmentRadiusData _segmentAbsoluteRadiusYzData; // for 3D probes only

        /// <summary>
        /// Supplies the inner point count, segment count, computation method, colored segment type
        /// and reference maximum deflection; new instances made for cloning share it.
        /// </summary>
        private readonly ComputedBendLineProbe _referenceBendLineProbe;
        private readonly UnifiedMinMaxValueProvider _unifiedMinMaxValueProvider;
        /// <summary>
        /// Its length is fixed at construction from the reference inner point count; an entry stays
        /// null when that point was not tracked.
        /// </summary>
        private readonly Point3D?[] _trackedInnerPoints;

        // Inverse-transformed inner points.
        // Not null only if any point is already computed.
        private Point3D?[] _displayInnerPoints = null;

        /// <summary>
        /// Typed backing field for Previous, so the bend line type is checked once on assignment
        /// and not on every read.
        /// </summary>
        private TrackedBendLineProbe _previous = null;

        /// <summary>
        /// Natural interpolating curve through all tracked points, built on first read and shared
        /// by deflection, length and segment computations.
        /// </summary>
        private readonly CachedValue<InterpolatingCurve3D> _cachedCurve;
        private readonly CachedValue<double?> _cachedMaxDeflection;

        #region Public properties

        public override TrackedProbe Previous
        {
            get => _previous;
            set
            {
                // Null is accepted to clear the link; any non-null probe that is not a bend line
                // probe throws ArgumentException.
                if (value != null && !(value is TrackedBendLineProbe))
                    throw new ArgumentException($"{nameof(TrackedBendLineProbe)} expected");

                _previous = (TrackedBendLineProbe)value;
            }
        }

        public IReadOnlyList<Point3D?> ReferenceInnerPoints => _referenceBendLineProbe.ReferenceInnerPoints;

        public IReadOnlyList<Point3D?> TrackedInnerPoints => _trackedInnerPoints;

        /// <summary>
        /// Null when the colored segment type is None, because SelectedSegmentValueComputer then
        /// returns null.
        /// </summary>
        public IReadOnlyList<double?> SegmentValues => SelectedSegmentValueComputer?.Values;

        public IReadOnlyList<double?> SegmentStrainValues => _segmentStrainData.Values;

        #endregion

        #region IScriptProbe interface

        /// <summary>
        /// Script access goes through the same lookup as GetCurrentValue, so it reads the same
        /// cached maximum deflection.
        /// </summary>
        double? IScriptBendLineProbe.MaxDeflection =>
            GetCurrentBendLineValueInternal(ComputedValueType.MaxDeflection);

        double? IScriptBendLineProbe.DeltaMaxDeflection =>
            GetCurrentBendLineValueInternal(ComputedValueType.DeltaMaxDeflection);

        #endregion

        /// <summary>
        /// Read on every access, so a change of colored type on the reference probe takes effect at
        /// once. On a 2D probe the Xz and Yz types return null fields; Displacement throws
        /// NotSupportedException and unknown values throw ArgumentOutOfRangeException.
        /// </summary>
        private RangedValueDataBase SelectedSegmentValueComputer
        {
            get
            {
                var segmentValueType = _referenceBendLineProbe.ColoredSegmentValueType;
                switch (segmentValueType)
                {
                    case ColoredSegmentValueType.None:
                        return null;
                    case ColoredSegmentValueType.Strain:
                        return _segmentStrainData;
                    case ColoredSegmentValueType.Deflection:
                        return _segmentDeflectionData;
                    case ColoredSegmentValueType.CurvatureXy:
                        return _segmentCurvatureXyData;
                    case ColoredSegmentValueType.CurvatureXz:
                        return _segmentCurvatureXzData;
                    case ColoredSegmentValueType.CurvatureYz:
                        return _segmentCurvatureYzData;
                    case ColoredSegmentValueType.RadiusXy:
                        return _segmentRadiusXyData;
                    case ColoredSegmentValueType.RadiusXz:
                        return _segmentRadiusXzData;
                    case ColoredSegmentValueType.RadiusYz:
                        return _segmentRadiusYzData;
                    case ColoredSegmentValueType.AbsoluteRadiusXy:
                        return _segmentAbsoluteRadiusXyData;
                    case ColoredSegmentValueType.AbsoluteRadiusXz:
                        return _segmentAbsoluteRadiusXzData;
                    case ColoredSegmentValueType.AbsoluteRadiusYz:
                        return _segmentAbsoluteRadiusYzData;
                    case ColoredSegmentValueType.Displacement:
                        throw new NotSupportedException("Displacement is not supported.");
                    default:
                        throw new ArgumentOutOfRangeException(nameof(ColoredSegmentValueType));
                }
            }
        }

        #region Constructors

        public TrackedBendLineProbe(
            ComputedBendLineProbe probe,
            UnifiedMinMaxValueProvider unifiedMinMaxValueProvider)
            : base(probe)
        {
            _referenceBendLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            _unifiedMinMaxValueProvider =
                unifiedMinMaxValueProvider ?? throw new ArgumentNullException(nameof(unifiedMinMaxValueProvider));

            // UpdatePositionsImpl, UpdateTrackerPoints and GetAllTrackedPoints all rely on this
            // length staying equal to the reference inner point count.
            _trackedInnerPoints = new Point3D?[probe.ReferenceInnerPoints.Count];

            _segmentStrainData = new SegmentStrainData(unifiedMinMaxValueProvider, _referenceBendLineProbe);
            _segmentDeflectionData = new SegmentDeflectionData(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount);

            _segmentCurvatureXyData = SegmentCurvatureData.CreateXy(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount);
            _segmentRadiusXyData = SegmentRadiusData.CreateXy(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: false);
            _segmentAbsoluteRadiusXyData = SegmentRadiusData.CreateXy(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: true);

            // Only 3D probes get Xz and Yz curvature and radius data; the existing null checks
            // depend on this.
            if (probe.Is3D)
            {
                _segmentCurvatureXzData = SegmentCurvatureData.CreateXz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount);
                _segmentCurvatureYzData = SegmentCurvatureData.CreateYz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount);
                _segmentRadiusXzData = SegmentRadiusData.CreateXz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: false);
                _segmentRadiusYzData = SegmentRadiusData.CreateYz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: false);
                _segmentAbsoluteRadiusXzData = SegmentRadiusData.CreateXz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: true);
                _segmentAbsoluteRadiusYzData = SegmentRadiusData.CreateYz(unifiedMinMaxValueProvider, _referenceBendLineProbe.SegmentCount, isAbsolute: true);
            }

            // The factories read this instance's current tracked points, so each value is computed
            // on the first read after a reset.
            _cachedCurve = new CachedValue<InterpolatingCurve3D>(CreateNaturalCurve);
            _cachedMaxDeflection = new CachedValue<double?>(ComputeCurrentMaxDeflection);
        }

        #endregion

        /// <summary>
        /// Copies tracked inner points into the clone's array, which already has the same length
        /// because CreateNewInstance uses the same reference. It also snapshots display points and
        /// copies segment data. The null-conditional calls skip Xz and Yz data on 2D probes, where
        /// the clone's fields are null as well.
        /// </summary>
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);

            TrackedBendLineProbe clone = (TrackedBendLineProbe)deepClone;
            Array.Copy(_trackedInnerPoints, clone._trackedInnerPoints, _trackedInnerPoints.Length);
            clone._displayInnerPoints = _displayInnerPoints?.ToArray();
            _segmentStrainData.CloneFields(clone._segmentStrainData);
            _segmentDeflectionData.CloneFields(clone._segmentDeflectionData);
            _segmentCurvatureXyData.CloneFields(clone._segmentCurvatureXyData);
            _segmentCurvatureXzData?.CloneFields(clone._segmentCurvatureXzData);
            _segmentCurvatureYzData?.CloneFields(clone._segmentCurvatureYzData);
            _segmentRadiusXyData.CloneFields(clone._segmentRadiusXyData);
            _segmentRadiusXzData?.CloneFields(clone._segmentRadiusXzData);
            _segmentRadiusYzData?.CloneFields(clone._segmentRadiusYzData);
            _segmentAbsoluteRadiusXyData.CloneFields(clone._segmentAbsoluteRadiusXyData);
            _segmentAbsoluteRadiusXzData?.CloneFields(clone._segmentAbsoluteRadiusXzData);
            _segmentAbsoluteRadiusYzData?.CloneFields(clone._segmentAbsoluteRadiusYzData);
            clone._cachedCurve.SetValueIfCached(_cachedCurve);
            clone._cachedMaxDeflection.SetValueIfCached(_cachedMaxDeflection);
        }

        /// <summary>
        /// Built from the same reference and provider, so the new instance has matching array sizes
        /// and the same 3D data fields before DeepCloneFields fills it.
        /// </summary>
        protected override TrackedProbe CreateNewInstance() => new TrackedBendLineProbe(_referenceBendLineProbe, _unifiedMinMaxValueProvider);

        protected internal override void ResetCachedProperties()
        {
            base.ResetCachedProperties();
            _cachedCurve.Reset();
            _cachedMaxDeflection.Reset();
        }

        /// <summary>
        /// Updates positions of inner points of a bend line.
        /// </summary>
        /// <returns>The number of remaining points of given <paramref name="trackedPositions"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when remaining number of points in <paramref name="trackedPositions"/> is less than number of inner bend line points.</exception>
        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            // The base class consumes the endpoint positions and returns the index of the first
            // unread one, and the inner points follow in order. Example: the base returns 2 and
            // there are 3 inner points, so indices 2, 3 and 4 are read and 5 is returned.
            int startIndex = base.UpdatePositionsImpl(trackedPositions, areComputationalObjectsCreated, arePositionsImported);

            for (int i = 0; i < _trackedInnerPoints.Length; i++)
            {
                _trackedInnerPoints[i] = trackedPositions[i + startIndex];
            }

            // Display points were derived from the previous tracked points, so they are dropped
            // here and rebuilt on demand by GetDisplayInnerPoints.
            _displayInnerPoints = null;

            Point3D?[] points = GetAllTrackedPoints();

            // The curve is built or read from the cache only for the SmoothCurve method; otherwise
            // deflection, curvature and radius data all receive null.
            InterpolatingCurve3D curve = _referenceBendLineProbe.ComputationMethod == BendLineComputationMethod.SmoothCurve ? _cachedCurve.Value : null;
            _segmentStrainData.Compute(points);
            _segmentDeflectionData.Compute(points, TrackedLine, curve);
            _segmentCurvatureXyData.Compute(curve);
            _segmentCurvatureXzData?.Compute(curve);
            _segmentCurvatureYzData?.Compute(curve);
            _segmentRadiusXyData.Compute(curve);
            _segmentRadiusXzData?.Compute(curve);
            _segmentRadiusYzData?.Compute(curve);
            _segmentAbsoluteRadiusXyData.Compute(curve);
            _segmentAbsoluteRadiusXzData?.Compute(curve);
            _segmentAbsoluteRadiusYzData?.Compute(curve);

            return startIndex + _trackedInnerPoints.Length;
        }

        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints, ICollection<int> clearIndexes)
        {
            if (movedPoints == null)
                throw new ArgumentNullException(nameof(movedPoints));

            // movedPoints is checked before delegating. The inner point count is added to the base
            // result, so the returned total covers the inner points as well.
            return base.UpdateTrackerPoints(movedPoints, resetPoints, clearIndexes) + _trackedInnerPoints.Length;
        }

        public void CopyExtendedValues(IDictionary<ProbeValueId, double?[]> extendedValues)
        {
            // Strain percent is exported from the segment strain values, only when the reference
            // probe exposes that value type and strain values exist.
            if (ReferenceProbe.ComputedValueTypes.Contains(ComputedValueType.StrainPercent) && SegmentStrainValues != null)
            {
                // The key pairs this probe's Id with StrainPercent, so an existing entry for the
                // same probe is overwritten. ToArray stores a snapshot and not the live list.
                ProbeValueId key = new ProbeValueId(Id, ComputedValueType.StrainPercent);
                extendedValues[key] = SegmentStrainValues.ToArray();
            }
        }

        /// <summary>
        /// Returns tracked positions of inner points of a bend line transformed into original probing space.
        /// </summary>
        public IReadOnlyList<Point3D?> GetDisplayInnerPoints()
        {
            // Converted only when a motion remover exists and nothing is cached yet; without a
            // remover the raw tracked points are returned as they are.
            if (MotionRemover != null && _displayInnerPoints == null)
            {
                // If any point is detected...
                if (TrackedInnerPoints.Any(pt => pt.HasValue))
                {
                    _displayInnerPoints =
                        TrackedInnerPoints.ConvertAllToArray(pt => MotionRemover.InverseTransform(pt));
                }
            }

            return _displayInnerPoints ?? TrackedInnerPoints;
        }

        /// <summary>
        /// Yields the base positions first and then the inner display points, so inner points come
        /// after whatever the base class yields.
        /// </summary>
        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            foreach (var pt in base.EnumerateRawPositions())
                yield return pt;

            foreach (Point3D? displayInnerPt in GetDisplayInnerPoints())
                yield return displayInnerPt;
        }

        /// <summary>
        /// Returns currently computed value of given type.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            // ignoreAveragingIfAny is not used because bend line values are not averaged
            return new ComputedValue { IsAveraged = false, Value = GetCurrentBendLineValueInternal(valueType) };
        }

        private double? GetCurrentBendLineValueInternal(ComputedValueType valueType)
        {
            // The line value types depend on strain support, 3D and derivative settings; those
            // types are delegated to the line computation, and only MaxDeflection and
            // DeltaMaxDeflection are handled here.
            ComputedValueType[] lineValueTypes = Reference.LineProbe.LineValueTypes(ReferenceLineProbe.StrainValuesSupported,
                ReferenceProbe.Is3D, ReferenceProbe.DerivativesComputed).ToArray();

            if (lineValueTypes.Contains(valueType))
                return GetCurrentLineValueInternal(valueType);

            switch (valueType)
            {
                case ComputedValueType.MaxDeflection:
                    return _cachedMaxDeflection.Value;
                case ComputedValueType.DeltaMaxDeflection:
                    // Nullable subtraction gives null if either side is null. Example: current 4.5
                    // and reference 4.0 give 0.5.
                    return _cachedMaxDeflection.Value - _referenceBendLineProbe.ReferenceMaxDeflection;
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueType), valueType, $"Output value type not supported for {Id} probe.");
            }
        }

        /// <summary>
        /// With no selected data set, for example when the type is None, a default zero-based
        /// minimal range is used.
        /// </summary>
        public Range2D GetSegmentValueRange(MapScaleRangeType scaleType) =>
            SelectedSegmentValueComputer?.GetValueRange(scaleType) ?? MapScaleModifier.GetDefaultZeroBasedMinimalRange();

        /// <summary>
        /// The layout is [Pt0, inner points..., Pt1], so 3 inner points give 5 entries. Without a
        /// tracked line both ends are null.
        /// </summary>
        public Point3D?[] GetAllTrackedPoints()
        {
            Point3D?[] allPoints = new Point3D?[_trackedInnerPoints.Length + 2];
            allPoints[0] = TrackedLine?.Pt0;
            Array.Copy(_trackedInnerPoints, 0, allPoints, 1, _trackedInnerPoints.Length);
            allPoints[allPoints.Length - 1] = TrackedLine?.Pt1;
            return allPoints;
        }

        /// <summary>
        /// Passes the curve cache and not a built curve, so the curve is created only if the
        /// reference probe's length computation reads it.
        /// </summary>
        protected override double? ComputeCurrentLength()
        {
            Point3D?[] points = GetAllTrackedPoints();
            return _referenceBendLineProbe.ComputeLength(TrackedLine, points, _cachedCurve);
        }

        /// <summary>
        /// Interpolates through every entry of GetAllTrackedPoints, null endpoints or inner points
        /// included; TryCreate decides how those are handled.
        /// </summary>
        private InterpolatingCurve3D CreateNaturalCurve()
        {
            var points = GetAllTrackedPoints();
            return InterpolatingCurve3D.TryCreate(InterpolatingCurveType.Natural, points);
        }

        /// <returns>Maximum deflection in probing space [mm].</returns>
        private double? ComputeCurrentMaxDeflection() =>
            _referenceBendLineProbe.ComputeMaxDeflection(TrackedLine, TrackedInnerPoints, _cachedCurve);
    }
}
