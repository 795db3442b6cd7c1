using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Common.CurveFitting;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using System;
using MathNet.Numerics;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Computation.MotionRemoval;
using Utils.Common;

namespace Privenex.Domain.Probes
{
    /// <summary>
    /// Tracked crack probe. Computes target value
    /// Uses ComputedCrackProbe as a reference -- it computes the direction of crack guiding line and 
    /// perpendicular lines representing width of the crack.
    /// </summary>
    internal class TrackedCrackProbe : TrackedProbe, IComputedCrackProbe, IScriptCrackProbe
    {
        /// <summary>
        /// Computed crack probe -- reference for tracked crack probe.
        /// </summary>
        public ComputedCrackProbe ReferenceCrackProbe { get; }

        #region Reference values (parameters for tracked static value computation)

        // Distances (on guiding line from from the crack start) of reference width lines intersecion points
        private readonly double?[] _referenceDistances;

        // Distance-percentage relationship (on threshold parameters) modeled with linear interpolation
        private LinearInterpolation1D _distanceToThresholdAbsolute;
        private LinearInterpolation1D _distanceToThresholdStrain;

        #endregion

        #region Tracked positions (updateable)

        // Tracked width lines. Transformed back from image space to input image space (if motion remover available).
        // May contain nulls where matching keypoints were not detected.
        private readonly Line3D?[] _trackedWidthLines;

        // Distances to reference crack guiding line intersection points
        private readonly double? []_trackedDistances;

        #endregion
        #region Computed values
        public IReadOnlyList<Line3D?> ReferenceWidthLines => ReferenceCrackProbe.ReferenceWidthLines;
        public IReadOnlyList<Line3D?> TrackedWidthLines => _trackedWidthLines;
        // Some canonical line computed from tracked width lines.
        public Line3D? TrackedGuidingLine { get; private set; }
        // Input image space guiding line, calculated on-demand.
        private Line3D? _displayGuidingLine;
        // Input image space width lines, calculated on-demand.
        private Line3D?[] _displayWidthLines;

        public Line3D? ReferenceGuidingLine => ReferenceCrackProbe.GuidingLine;

        #endregion
        #region Cached values
        private readonly CachedValue<double?> _cachedCrackLength;
        private readonly CachedValue<IReadOnlyCollection<double?>> _cachedWidthStrains;   // Strain for each width line
        private readonly CachedValue<IReadOnlyCollection<double?>> _cachedWidthDeltaLengths;  // Delta length for each width line
        #endregion

        // Previous tracked probe.
        private TrackedCrackProbe _previous;

        #region Constructor - initialization

        public TrackedCrackProbe(ComputedCrackProbe probe, bool createComputationalObjects) : base(probe)
        {
            ReferenceCrackProbe = probe ?? throw new ArgumentNullException(nameof(probe));

            // Every per-line array has the reference line count. ComputeWidthStrains and
            // ComputeWidthDeltaLengths index the tracked lines by the reference index and rely on
            // this.
            _trackedDistances = new double?[probe.ReferenceWidthLines.Count];
            _trackedWidthLines = new Line3D?[probe.ReferenceWidthLines.Count];

            // Computational objects won't be created for cloned measurements.
            // They don't need to be updated, and only tracked position aren't recomputed.
            if (createComputationalObjects)
            {
                // Only instances created for computation hold reference distances. Clones get null
                // here, and TryGetGuidingLineAndDistances throws for them.
                _referenceDistances = ComputeReferenceDistances(probe);

                // Compute distance thresholds / strain percentages relationship.
                int firstIndex = Array.FindIndex(_referenceDistances, x => x.HasValue);
                int lastIndex = Array.FindLastIndex(_referenceDistances, x => x.HasValue);
                // The threshold varies linearly along the guiding line. It runs from the first
                // range value at the first reference distance to the second value at the last one.
                // If no reference line intersects the guiding line, the index is -1 and no mapping
                // is made, so the crack length stays null.
                _distanceToThresholdAbsolute = TryGetDistanceToThresholdMapping(firstIndex, lastIndex, true);
                _distanceToThresholdStrain = TryGetDistanceToThresholdMapping(firstIndex, lastIndex, false);
            }

            _cachedCrackLength = new CachedValue<double?>(ComputeCrackLength);
            _cachedWidthStrains = new CachedValue<IReadOnlyCollection<double?>>(ComputeWidthStrains);
            _cachedWidthDeltaLengths = new CachedValue<IReadOnlyCollection<double?>>(ComputeWidthDeltaLengths);
        }

        private LinearInterpolation1D TryGetDistanceToThresholdMapping(int distanceIndex0, int distanceIndex1, bool useAbsoluteThreshold)
        {
            if (_referenceDistances == null ||
                distanceIndex0 < 0 || distanceIndex1 < 0)
                return null;

            // Both indices come from FindIndex/FindLastIndex with HasValue, so these Value
            // accesses hold non-null entries.
            double strainX0 = _referenceDistances[distanceIndex0].Value;
            double strainX1 = _referenceDistances[distanceIndex1].Value;
            var (thr0, thr1) = ReferenceCrackProbe.GetThresholdRange(useAbsoluteThreshold);
            return new LinearInterpolation1D(strainX0, strainX1, (double)thr0, (double)thr1);
        }

        private static double?[] ComputeReferenceDistances(ComputedCrackProbe probe)
        {
            var referenceWidthLines = probe.ReferenceWidthLines;
            var referenceLineIntersections = GetLineIntersections(probe.GuidingLine, referenceWidthLines);

            // Distances of the references
            return GetDistancesFromPoint(probe.GuidingLine.Pt0, referenceLineIntersections);
        }

        public override TrackedProbe Previous
        {
            get => _previous;
            set
            {
                // Null is accepted to clear the link. Any other probe type is rejected, so
                // `_previous` always holds a crack probe or null.
                if (value != null && !(value is TrackedCrackProbe))
                    throw new ArgumentException("TrackedCrackProbe expected");
                _previous = (TrackedCrackProbe) value;
            }
        }
        #endregion

        #region Cloning

        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);

            var clone = (TrackedCrackProbe) deepClone;
            // Deep clone: values
            // Reference-only
            if (_referenceDistances != null && clone._referenceDistances != null)
                Array.Copy(_referenceDistances, clone._referenceDistances, _referenceDistances.Length);
            // Deep clone: strain-to-threshold mapping -- used for Previous link
            clone._distanceToThresholdAbsolute = _distanceToThresholdAbsolute;
            clone._distanceToThresholdStrain = _distanceToThresholdStrain;
            // Copy raw tracked positions
            // Deep clone: tracked positions (used for Previous link)
            Array.Copy(_trackedDistances, clone._trackedDistances, _trackedDistances.Length);
            Array.Copy(_trackedWidthLines, clone._trackedWidthLines, _trackedWidthLines.Length);
            // ToArray gives the clone its own array, so clearing or refilling the source's display
            // lines does not affect it.
            clone._displayWidthLines = _displayWidthLines?.ToArray();
            clone.TrackedGuidingLine = TrackedGuidingLine;
            clone._displayGuidingLine = _displayGuidingLine;

            // Deep clone: cached values
            clone._cachedCrackLength.SetValueIfCached(_cachedCrackLength);
            clone._cachedWidthStrains.SetValueIfCached(_cachedWidthStrains);
            clone._cachedWidthDeltaLengths.SetValueIfCached(_cachedWidthDeltaLengths);
        }

        protected override TrackedProbe CreateNewInstance()
        {
            // We will ignore Previous link when cloning.
            return new TrackedCrackProbe(ReferenceCrackProbe, false);
        }
        #endregion

        #region Tracked values update

        // Guiding line tracked positions are computed back from guiding line
        public Line3D? GetDisplayGuidingLine()
        {
            if (MotionRemover != null && !_displayGuidingLine.HasValue)
            {
                Point3D? startPt = MotionRemover.InverseTransform(TrackedGuidingLine?.Pt0);
                Point3D? endPt = MotionRemover.InverseTransform(TrackedGuidingLine?.Pt1);
                _displayGuidingLine = NullablePointsToLine(startPt, endPt);
            }
            // Without a motion remover the tracked line is returned as is. A null result from the
            // inverse transform also falls back to the tracked line.
            return _displayGuidingLine ?? TrackedGuidingLine;
        }

        public IReadOnlyList<Line3D?> GetDisplayWidthLines()
        {
            if (MotionRemover != null && _displayWidthLines == null)
            {
                // When every tracked line is null, nothing is cached. The check is repeated on
                // each call, and the tracked list is returned.
                if (TrackedWidthLines.Any(pt => pt.HasValue))
                {
                    _displayWidthLines = TrackedWidthLines.ConvertAllToArray(item =>
                        NullablePointsToLine(
                            MotionRemover.InverseTransform(item?.Pt0),
                            MotionRemover.InverseTransform(item?.Pt1)));
                }
            }
            return _displayWidthLines ?? TrackedWidthLines;
        }

        protected internal override void ResetCachedProperties()
        {
            _cachedCrackLength.Reset();
            _cachedWidthStrains.Reset();
            _cachedWidthDeltaLengths.Reset();
        }

        // Track positions: tracked + computed
        // Overriding from baseclass:
        // - _trackedPositions have length = 2*reference lines + 2 * length of positionsToBeTracked array
        //   where the first 2 values in _trackedPositions correspond to positionsToBeTracked array and
        //   others follow 2 by 2 for each width line
        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions, 
            bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            // Skip points to be tracked
            int trackedPointOffset = arePositionsImported ? 2 : 0;
            for (int i = 0; i < _trackedWidthLines.Length; i++)
            {
                int j0 = 2 * i;
                _trackedWidthLines[i] = NullablePointsToLine(trackedPositions[j0 + trackedPointOffset], 
                    trackedPositions[j0 + 1 + trackedPointOffset]);
            }
            // Cleared so that the next GetDisplayWidthLines call re-transforms the new tracked
            // lines.
            _displayWidthLines = null;

            // Without computational objects the guiding line and tracked distances are left
            // unchanged. Only the width lines follow the new positions.
            if (areComputationalObjectsCreated)
                TrackedGuidingLine = TryGetGuidingLineAndDistances(_trackedDistances);
            // The display guiding line is derived from TrackedGuidingLine, so it must be
            // invalidated after every update.
            _displayGuidingLine = default;

            return 2 * _trackedWidthLines.Length + trackedPointOffset;
        }

        // Returns the number of tracker points, two for each width line.
        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints,
            ICollection<int> clearIndexes)
        {
            if (movedPoints == null)
                throw new ArgumentNullException(nameof(movedPoints));

            // Two tracker points per width line. The moved, reset and clear collections are not
            // used beyond the null check.
            return 2 * _trackedWidthLines.Length;
        }
        #endregion

        protected override void CommitLastUpdateImpl()
        {
            // No stored data to be committed.
        }

        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            // The order is the two guiding line points and then two points per width line. Nulls
            // are kept, so positions stay aligned with line indices.
            Line3D? guidingLine = GetDisplayGuidingLine();
            yield return guidingLine?.Pt0;
            yield return guidingLine?.Pt1;
            IReadOnlyList<Line3D?> widthLines = GetDisplayWidthLines();
            foreach (Line3D? widthLine in widthLines)
            {
                yield return widthLine?.Pt0;
                yield return widthLine?.Pt1;
            }
        }

        #region ITrackedValue, ITrackedLengthStatistics

        double? IScriptCrackProbe.CrackLength => GetCurrentCrackProbeValueInternal(ComputedValueType.CrackLength);

        double? IScriptCrackProbe.MinTransStrainPercent => GetCurrentCrackProbeValueInternal(ComputedValueType.MinTransStrainPercent);

        double? IScriptCrackProbe.MaxTransStrainPercent => GetCurrentCrackProbeValueInternal(ComputedValueType.MaxTransStrainPercent);

        double? IScriptCrackProbe.AverageTransStrainPercent => GetCurrentCrackProbeValueInternal(ComputedValueType.AverageTransStrainPercent);

        double? IScriptCrackProbe.MinDeltaWidth => GetCurrentCrackProbeValueInternal(ComputedValueType.MinDeltaWidth);

        double? IScriptCrackProbe.MaxDeltaWidth => GetCurrentCrackProbeValueInternal(ComputedValueType.MaxDeltaWidth);

        double? IScriptCrackProbe.AverageDeltaWidth => GetCurrentCrackProbeValueInternal(ComputedValueType.AverageDeltaWidth);

        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            // Crack probe values are never averaged, whatever ignoreAveragingIfAny says.
            return new ComputedValue() { IsAveraged = false, Value = GetCurrentCrackProbeValueInternal(valueType) };
        }

        private double? GetCurrentCrackProbeValueInternal(ComputedValueType valueType)
        {
            switch (valueType)
            {
                case ComputedValueType.CrackLength:
                    return _cachedCrackLength.Value;

                case ComputedValueType.MinTransStrainPercent:
                    return ComputeMinTransStrainPercent();
                case ComputedValueType.MaxTransStrainPercent:
                    return ComputeMaxTransStrainPercent();
                case ComputedValueType.AverageTransStrainPercent:
                    return ComputeAverageTransStrainPercent();

                case ComputedValueType.MinDeltaWidth:
                    return ComputeMinDeltaWidth();
                case ComputedValueType.MaxDeltaWidth:
                    return ComputeMaxDeltaWidth();
                case ComputedValueType.AverageDeltaWidth:
                    return ComputeAverageDeltaWidth();
            }
            // Only crack length and the six width statistics are supported. Every other value type
            // throws.
            throw new ArgumentOutOfRangeException(nameof(valueType), valueType, "Output value type not supported for " + Id + " probe.");
        }
        #endregion

        #region Tracked value computation internal logic

        // Fitting line through width lines
        internal static Line3D? TryFitCentralLine(IReadOnlyCollection<Line3D?> widthLines, bool useMidPointsNotEndPoints)
        {
            var lines = widthLines.Where(line => line.HasValue).Select(line => line.Value);
            var pts = (useMidPointsNotEndPoints ?
                    lines.Select(line => line.GetMiddlePoint()) :
                    lines.SelectMany(line => new[] {line.Pt0, line.Pt1}))
                .ToList();
            // A line fit needs at least two points. With midpoints, that means at least two
            // non-null width lines.
            if (pts.Count < 2)
                return default;
            return OrthogonalRegression.Fit3D(pts)?.ToLine3D(1);
        }

        internal static Point3D?[] GetLineIntersections(Line3D line, IReadOnlyList<Line3D?> widthLines)
        {
            var distances = new Point3D?[widthLines.Count];
            for (int i = 0; i < widthLines.Count; i++)
            {
                if (widthLines[i].HasValue)
                {
                    distances[i] = line.GetIntersection(widthLines[i].Value, double.MaxValue);
                }
            }
            return distances;
        }

        internal static double?[] GetDistancesFromPoint(Point3D zeroPt, IReadOnlyList<Point3D?> pts, double?[] distances = null)
        {
            if (distances == null) 
                distances = new double?[pts.Count];
            for (int i = 0; i < pts.Count; i++)
                distances[i] = pts[i]?.DistanceTo(zeroPt);
            return distances;
        }

        // On successful match this will update distances between intersections of width lines and virtual guiding line.
        private Line3D? TryGetGuidingLineAndDistances(double?[] distancesToUpdate)
        {
            // Clones cannot recompute tracked positions because they lack reference distances.
            if (_referenceDistances == null)
                throw new InvalidOperationException($"{this} cannot be used for tracked position updates as " +
                    "computational objects had not been created in the constructor. This means the objects had only been cloned and not created for computation.");

            if (distancesToUpdate.Length != TrackedWidthLines.Count)
                throw new ArgumentOutOfRangeException(nameof(distancesToUpdate.Length));

            // Central (guiding) line from width lines.
            var guidingLine = TryFitCentralLine(TrackedWidthLines, useMidPointsNotEndPoints: true);
            if (!guidingLine.HasValue)
                return default;
            // We need projection of all width line end points onto the guiding line.

            // All line end points crossings can be found without any problems, as these end points should always remain visible/trackable.
            // But the intersections may not be with width lines as they may not always remain trackable. If those are null, just reuse the reference.

            Point3D?[] intersections = GetLineIntersections(guidingLine.Value, TrackedWidthLines);
            // First and last non-null intersection
            int first = Array.FindIndex(intersections, pt => pt.HasValue);
            if (first < 0)
                return default;
            int limit = Array.FindLastIndex(intersections, pt => pt.HasValue);
            if (limit < 0)
                return default;
            // A single intersection cannot define a distance axis, so at least two different width
            // lines must cross the fitted line.
            if (first == limit)
                return default;

            Point3D startPt = intersections[first].Value;
            Point3D endPt = intersections[limit].Value;

            // Tracked distances are measured from the first non-null intersection. The regression
            // intercept then relates that origin to the reference origin, which is the guiding
            // line's Pt0.
            var trackedDistances = GetDistancesFromPoint(startPt, intersections);
            
            // Tracked distances can now contain nulls for width lines where matching keypoints were not detected.
            // We extract non-null pairs with matching reference distances for fitting.
            List<double> referenceDistancesNonNull = new List<double>(trackedDistances.Length);
            List<double> trackedDistancesNonNull = new List<double>(trackedDistances.Length);

            for (int i = 0; i < trackedDistances.Length; ++i)
            {
                double? refDist = _referenceDistances[i];
                double? tracDist = trackedDistances[i];
                if (refDist.HasValue && tracDist.HasValue)
                {
                    referenceDistancesNonNull.Add(refDist.Value);
                    trackedDistancesNonNull.Add(tracDist.Value);
                }
            }

            // Fit linear regression -- mapping reference to tracked distances. We need intercept for pairs (ref dist, shift from ref distance)
            // The fit must have at least 2 points.
            if (referenceDistancesNonNull.Count < 2)
                return default;
            var fit = LinearRegression.Fit(referenceDistancesNonNull, trackedDistancesNonNull);
            // Evaluating the fit at reference distance 0 gives the tracked distance that
            // corresponds to the crack start. For example, reference distances 10, 20, 30 and
            // tracked distances 12, 22, 32 give slope 1 and intercept 2. The shifted distances
            // then become 10, 20, 30.
            double intercept = LinearRegression.Eval(fit, 0);

            // Distance shifts from reference
            for (int i = 0; i < trackedDistances.Length; ++i)
                distancesToUpdate[i] = trackedDistances[i] - intercept;

            // To make the refGuidingLine interval precise, we need to know distance to the very last pixel on the line.
            var refGuidingLine = new Line3D(endPt, startPt);
            double? endDistance = distancesToUpdate[limit];
            // The fitted line starts at the point reached by walking back from the last
            // intersection, toward the first, by the shifted distance of the last line. It ends at
            // the last intersection. The start is therefore where reference distance zero falls on
            // the tracked line, and not merely the first tracked intersection.
            var guidingLineParams = new Line3D(refGuidingLine.GetEndPointForLength(endDistance.Value), endPt);
            return guidingLineParams;
        }

        #endregion

        #region Computed width probe values

        internal static double? FindLocationXForFirstRoot(IReadOnlyList<double> xs, IReadOnlyList<double> ys, int degree)
        {
            if (xs.Count < 2)
                return default;

            // Search for zero crossing from positive to non-positive at a first occurence.
            int i0 = -1;
            for (int i = 0; i < xs.Count - 1; ++i)
            {
                // Only the first crossing from positive to zero or negative counts. Later
                // crossings, and rises back above zero, are ignored. The points are used in list
                // order, which follows the width line indices and is not sorted by distance.
                if (ys[i] > 0 && ys[i + 1] <= 0)
                {
                    i0 = i;
                    break;
                }
            }
            if (i0 < 0)
                return default;
            
            // The polynomial is fitted around the bracketing pair found above. Its degree comes
            // from the reference probe's InterpolationDegree.
            var fit = PolynomialFitter.FitExact(degree, xs, ys, i0 + 0.5f);
            if (fit.Degree < 0)
                return default;

            foreach (var root in fit.FindRealRoots())
            {
                // Only a real root lying inside the bracketing interval is accepted. Roots of the
                // polynomial outside that interval yield null, not a length.
                if (xs[i0] <= root && root <= xs[i0 + 1])
                    return root;
            }
            return default;
        }

        private double? ComputeCrackLength()
        {
            double? ComputeAbsDiff(double? referenceLength, double? trackedLength)
            {
                if (!trackedLength.HasValue || !referenceLength.HasValue)
                    return default;
                // This is the signed difference, tracked minus reference, in length units. It is
                // compared against the absolute threshold range.
                return trackedLength.Value - referenceLength.Value;
            }

            // Linear strain-distance interpolation is not initialized, there is no tracked length that crosses the threshold.
            LinearInterpolation1D strainToDistanceMap = ReferenceCrackProbe.UseAbsoluteThreshold ?
                _distanceToThresholdAbsolute :
                _distanceToThresholdStrain;
            if (strainToDistanceMap == null)
                return default;

            var compareFunc = ReferenceCrackProbe.UseAbsoluteThreshold ?
                new Func<double?, double?, double?>(ComputeAbsDiff) :
                new Func<double?, double?, double?>(TrackedLineProbe.ComputeStrainPercent);

            // Distances and their values relative to the threshold, for lines which are not missing
            var xs = new List<double>(TrackedWidthLines.Count);
            var ys = new List<double>(TrackedWidthLines.Count);
            // For every line we compute mapping of our tracked strain/length to reference values for (strain/length, length shift) pair
            // after substracting those values from tracked values -- this map is zero at distance of reference threshold.
            for (int i = 0; i < TrackedWidthLines.Count; i++)
            {
                if (!TrackedWidthLines[i].HasValue)
                    continue;
                var distance = _trackedDistances[i];
                // A missing reference line makes the value null, so that line is skipped even when
                // it was tracked.
                var value = compareFunc(ReferenceWidthLines[i]?.Length, TrackedWidthLines[i].Value.Length);
                if (distance.HasValue && value.HasValue)
                {
                    xs.Add(distance.Value);
                    // Subtracting the threshold interpolated at the same distance makes ys zero
                    // exactly where the line's strain or width change equals the threshold. A sign
                    // change in ys marks the crack tip. For example, thresholds of 5 and 1 at
                    // distances 10 and 30 give 3 at distance 20. A strain of 4 there yields a y of
                    // 1.
                    ys.Add(value.Value - strainToDistanceMap.GetY(distance.Value));
                }
            }

            // The crack length is the location of the first threshold crossing.
            return FindLocationXForFirstRoot(xs, ys, ReferenceCrackProbe.InterpolationDegree);
        }

        private double? ComputeMinTransStrainPercent()
        {
            var items = _cachedWidthStrains.Value;
            if (items == null)
                return default;
            // Min, Max and Average over nullable doubles skip nulls. They return null only when
            // every width line lacks a value.
            return items.Min();
        }

        private double? ComputeMaxTransStrainPercent()
        {
            var items = _cachedWidthStrains.Value;
            if (items == null)
                return default;
            return items.Max();
        }

        private double? ComputeAverageTransStrainPercent()
        {
            var items = _cachedWidthStrains.Value;
            if (items == null)
                return default;
            return items.Average();
        }

        private double? ComputeMinDeltaWidth()
        {
            var items = _cachedWidthDeltaLengths.Value;
            if (items == null)
                return default;
            return items.Min();
        }

        private double? ComputeMaxDeltaWidth()
        {
            var items = _cachedWidthDeltaLengths.Value;
            if (items == null)
                return default;
            return items.Max();
        }

        private double? ComputeAverageDeltaWidth()
        {
            var items = _cachedWidthDeltaLengths.Value;
            if (items == null)
                return default;
            return items.Average();
        }

        private List<double?> ComputeWidthStrains()
        {
            // Each strain pairs a reference line with the tracked line of the same index. Either
            // one being null gives a null entry.
            return ReferenceWidthLines.Select((refWidthLine, i) => TrackedLineProbe.ComputeStrainPercent(refWidthLine, TrackedWidthLines[i])).ToList();
        }

        private List<double?> ComputeWidthDeltaLengths()
        {
            return ReferenceWidthLines.Select((refWidthLine, i) =>
            {
                double? length1 = TrackedWidthLines[i]?.Length;
                double? length2 = refWidthLine?.Length;
                if (!length1.HasValue || !length2.HasValue)
                    return default(double?);
                return length1.Value - length2.Value;
            }).ToList();
        }
        #endregion
    }
}
