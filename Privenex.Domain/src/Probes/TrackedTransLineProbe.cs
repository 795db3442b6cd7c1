/*
 * Tracks a transverse-line probe frame by frame. After the base class handles the axial line, it
 * turns consecutive pairs of tracked points into width lines, optionally corrects them with a
 * tensile tracker and the layout service, and picks a minimum-width line. Width, transverse
 * strain, delta width, Poisson's ratio, R value and precision figures are computed lazily from
 * those lines through CachedValue fields; these caches are reset when positions change and copied
 * when the probe is deep-cloned. Each position update appends the probe to a shared data history,
 * which later supplies the time series for the Poisson's ratio regression. When the reference
 * probe has a maintained t0, widths are derived from that length scaled by strain rather than from
 * raw lengths divided by the width correction factor.
 */
using Privenex.Domain.Computation.MotionRemoval;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Scripts.Probes;
using GalriNor.Tracking.ShapeFitting;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using Privenex.Domain.Methods.ValueConverters;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Common;
using WpfCanvas.ProbeServices;

namespace Privenex.Domain.Probes
{
    /// <summary>
    /// $include{cref} <see cref="TrackedLineProbe"/>
    /// </summary>
    internal class TrackedTransLineProbe : TrackedLineProbe, IComputedTransLineProbe, IScriptTransLineProbe, IReadOnlyTrackedTransLineProbe
    {
        /// <summary>
        /// Reference model shared with every clone; it supplies the reference width lines, layout
        /// settings, strain thresholds and the optional maintained t0.
        /// </summary>
        private readonly ComputedTransLineProbe _referenceTransLineProbe;
        /// <summary>
        /// Shared across clones and not null-checked; UpdatePositionsImpl appends to it when
        /// present and ComputePoissonsRatio reads its history.
        /// </summary>
        private readonly TrackedTransLineProbeDataHistory _probeDataHistory;
        private readonly IValueConverter _valueConverter;
        /// <summary>
        /// Only set on instances built with computational objects; when null, the minimum width
        /// line is chosen as the shortest tracked width line instead.
        /// </summary>
        private readonly MinWidthLocator? _minWidthLocator;
        /// <summary>
        /// Normal distance reported by the locator for the current minimum width line; it is null
        /// without a locator, and then ComputeMinWidthPrecisionNormal also returns null.
        /// </summary>
        private double? _minWidthLineNormalDistance;
        /// <summary>
        /// One slot per reference width line, sized once in the constructor; slot i holds the line
        /// between points nextPointIndex + 2i and nextPointIndex + 2i + 1, or null when either
        /// point is missing.
        /// </summary>
        private readonly Line3D?[] _trackedWidthLines;
        /// <summary>
        /// Lazily built copy of the width lines with the motion remover's inverse transform
        /// applied; cleared on each position update so GetDisplayWidthLines rebuilds it from the
        /// new lines.
        /// </summary>
        private Line3D?[]? _displayWidthLines;
        /// <summary>
        /// Present only with computational objects; when set and positions are not imported, its
        /// corrected points replace the tracked points before width lines are built.
        /// </summary>
        private readonly TransLineTensileTracker? _tensileTracker;

        private TrackedTransLineProbe? _previous;
        /// <summary>
        /// The setter rejects any other probe type, so the typed _previous field always holds a
        /// TrackedTransLineProbe or null.
        /// </summary>
        public override TrackedProbe? Previous
        {
            get { return this._previous; }
            set
            {
                if (value is not null && value is not TrackedTransLineProbe)
                {
                    throw new ArgumentException("TrackedTransLineProbe expected.");
                }
                this._previous = (TrackedTransLineProbe?)value;
            }
        }

        public IReadOnlyList<Line3D?> ReferenceWidthLines => this._referenceTransLineProbe.ReferenceWidthLines;
        /// <summary>
        /// Exposes the internal array itself, so its contents change in place on every position
        /// update.
        /// </summary>
        public IReadOnlyList<Line3D?> TrackedWidthLines => this._trackedWidthLines;

        /// <summary>
        /// Reassigned on each position update: from the locator when present; otherwise the
        /// shortest tracked width line, or null while width values are averaged.
        /// </summary>
        public Line3D? MinWidthLine { get; private set; }

        // These values are computed here instead of ComputedTransLineProbe, because
        // probe line m may be maintained by t0, i.e. averaged with a distance.
        // A locator is still needed for fitting to minimize error and be able to display the line.
        private readonly CachedValue<double?> _cachedMinWidth;
        private readonly CachedValue<double?> _cachedMaxWidth;
        private readonly CachedValue<double?> _cachedAverageWidth;
        private readonly CachedValue<double?> _cachedMinTransStrainPercent;
        private readonly CachedValue<double?> _cachedMaxTransStrainPercent;
        private readonly CachedValue<double?> _cachedAverageTransStrainPercent;
        private readonly CachedValue<double?> _cachedMinDeltaWidth;
        private readonly CachedValue<double?> _cachedMaxDeltaWidth;
        private readonly CachedValue<double?> _cachedAverageDeltaWidth;
        private readonly CachedValue<double?> _cachedPoissonsRatio;
        private readonly CachedValue<double?> _cachedRValue;
        private readonly CachedValue<double?> _cachedMinWidthPrecisionNormal;
        private readonly CachedValue<double?> _cachedMinWidthPrecisionEuclidean;
        /// <summary>
        /// Its compute method reads the cached average transverse strain, so this cache depends on
        /// that one being current.
        /// </summary>
        private readonly CachedValue<bool> _cachedAreWidthValuesAveraged;
        public bool WidthValuesAveraged => this._cachedAreWidthValuesAveraged.Value;

        /// <summary>
        /// Clones from CreateNewInstance pass false for createComputationalObjects and so have no
        /// locator or tensile tracker; they rely on the state copied in DeepCloneFields.
        /// </summary>
        public TrackedTransLineProbe(ComputedTransLineProbe probe, TrackedTransLineProbeDataHistory probeDataHistory,
            IValueConverter valueConverter, bool createComputationalObjects)
            : base(probe)
        {
            this._referenceTransLineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            this._probeDataHistory = probeDataHistory;
            this._valueConverter = valueConverter ?? throw new ArgumentNullException(nameof(valueConverter));

            // result of locator is static, don't need to re-instantiate it for each frame
            // so no need to put it in FrameTracker
            this._minWidthLocator = createComputationalObjects ? probe.CreateMinWidthLocator() : null;

            // The length comes from the reference probe, which fixes the point layout and
            // guarantees that the Array.Copy in DeepCloneFields sees equal lengths.
            this._trackedWidthLines = new Line3D?[probe.ReferenceWidthLines.Count];

            // Each cache is bound to its compute method; a value is computed on first read and
            // kept until ResetCachedProperties.
            this._cachedMinWidth = new(this.ComputeMinWidth);
            this._cachedMaxWidth = new(this.ComputeMaxWidth);
            this._cachedAverageWidth = new(this.ComputeAverageWidth);
            this._cachedMinTransStrainPercent = new(this.ComputeMinTransStrainPercent);
            this._cachedMaxTransStrainPercent = new(this.ComputeMaxTransStrainPercent);
            this._cachedAverageTransStrainPercent = new(this.ComputeAverageTransStrainPercent);
            this._cachedMinDeltaWidth = new(this.ComputeMinDeltaWidth);
            this._cachedMaxDeltaWidth = new(this.ComputeMaxDeltaWidth);
            this._cachedAverageDeltaWidth = new(this.ComputeAverageDeltaWidth);
            this._cachedPoissonsRatio = new(this.ComputePoissonsRatio);
            this._cachedRValue = new(this.ComputeRValue);
            this._cachedMinWidthPrecisionNormal = new(this.ComputeMinWidthPrecisionNormal);
            this._cachedMinWidthPrecisionEuclidean = new(this.ComputeMinWidthPrecisionEuclidean);
            this._cachedAreWidthValuesAveraged = new(this.AreWidthValuesAveraged);

            // May still be null if the reference probe does not provide a tensile tracker.
            this._tensileTracker = createComputationalObjects ? probe.TryCreateTensileTracker(valueConverter) : null;
        }

        /// <summary>
        /// Copies per-frame state into an instance created by CreateNewInstance. SetValueIfCached
        /// transfers only values already computed, so the clone reports the same results without
        /// recomputing them from its own lines.
        /// </summary>
        protected override void DeepCloneFields(TrackedProbe deepClone)
        {
            base.DeepCloneFields(deepClone);

            TrackedTransLineProbe clone = (TrackedTransLineProbe)deepClone;
            // Copies into the clone's own array, which has the same length because both instances
            // share one reference probe.
            Array.Copy(this._trackedWidthLines, clone._trackedWidthLines, this._trackedWidthLines.Length);
            // The display array is copied rather than shared, so later updates on either instance
            // cannot alter the other's display lines.
            clone._displayWidthLines = this._displayWidthLines?.ToArray(); // Must not share the same array.
            clone.MinWidthLine = this.MinWidthLine;
            clone._minWidthLineNormalDistance = this._minWidthLineNormalDistance;
            clone._cachedMinWidth.SetValueIfCached(this._cachedMinWidth);
            clone._cachedMaxWidth.SetValueIfCached(this._cachedMaxWidth);
            clone._cachedAverageWidth.SetValueIfCached(this._cachedAverageWidth);
            clone._cachedMinTransStrainPercent.SetValueIfCached(this._cachedMinTransStrainPercent);
            clone._cachedMaxTransStrainPercent.SetValueIfCached(this._cachedMaxTransStrainPercent);
            clone._cachedAverageTransStrainPercent.SetValueIfCached(this._cachedAverageTransStrainPercent);
            clone._cachedMinDeltaWidth.SetValueIfCached(this._cachedMinDeltaWidth);
            clone._cachedMaxDeltaWidth.SetValueIfCached(this._cachedMaxDeltaWidth);
            clone._cachedAverageDeltaWidth.SetValueIfCached(this._cachedAverageDeltaWidth);
            clone._cachedPoissonsRatio.SetValueIfCached(this._cachedPoissonsRatio);
            clone._cachedRValue.SetValueIfCached(this._cachedRValue);
            clone._cachedMinWidthPrecisionNormal.SetValueIfCached(this._cachedMinWidthPrecisionNormal);
            clone._cachedMinWidthPrecisionEuclidean.SetValueIfCached(this._cachedMinWidthPrecisionEuclidean);
            clone._cachedAreWidthValuesAveraged.SetValueIfCached(this._cachedAreWidthValuesAveraged);
        }

        /// <summary>
        /// The clone shares the reference probe, data history and converter but skips creating a
        /// locator and a tensile tracker.
        /// </summary>
        protected override TrackedProbe CreateNewInstance()
        {
            return new TrackedTransLineProbe(this._referenceTransLineProbe, this._probeDataHistory, this._valueConverter, createComputationalObjects: false);
        }

        /// <summary>
        /// Every CachedValue field must be reset here; a cache left out would keep reporting the
        /// previous frame's result.
        /// </summary>
        protected internal override void ResetCachedProperties()
        {
            base.ResetCachedProperties();
            this._cachedMinWidth.Reset();
            this._cachedMaxWidth.Reset();
            this._cachedAverageWidth.Reset();
            this._cachedMinTransStrainPercent.Reset();
            this._cachedMaxTransStrainPercent.Reset();
            this._cachedAverageTransStrainPercent.Reset();
            this._cachedMinDeltaWidth.Reset();
            this._cachedMaxDeltaWidth.Reset();
            this._cachedAverageDeltaWidth.Reset();
            this._cachedPoissonsRatio.Reset();
            this._cachedRValue.Reset();
            this._cachedMinWidthPrecisionNormal.Reset();
            this._cachedMinWidthPrecisionEuclidean.Reset();
            this._cachedAreWidthValuesAveraged.Reset();
        }

        protected override int UpdatePositionsImpl(
            IReadOnlyList<Point3D?> trackedPositions, bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            // Both the tensile tracker's prediction and the data history depend on the timestamp.
            if (this.TimeStampSeconds is null)
            {
                throw new InvalidOperationException("Timestamp must be set.");
            }

            // For predictions, use the (possibly corrected) points.
            IReadOnlyList<Point3D?> points;
            // Imported positions are used exactly as given; only live tracking passes through the
            // tensile tracker.
            if (this._tensileTracker is not null && !arePositionsImported)
            {
                this._tensileTracker.PredictPositions(this.TimeStampSeconds.Value, trackedPositions);
                points = this._tensileTracker.CorrectedPoints;
            }
            else
            {
                points = trackedPositions;
            }

            // When the axial line is not tracked, the base class consumes nothing and width points
            // start at index 0.
            int nextPointIndex = this._referenceTransLineProbe.IsAxialLineTracked
                ? base.UpdatePositionsImpl(points, areComputationalObjectsCreated, arePositionsImported)
                : 0;
            for (int i = 0; i < this._trackedWidthLines.Length; i++)
            {
                int pointIndex = nextPointIndex + (i * 2);
                this._trackedWidthLines[i] = NullablePointsToLine(points[pointIndex], points[pointIndex + 1]);
            }

            // The width lines just changed, so any display copy derived from the old lines is
            // dropped.
            this._displayWidthLines = null;

            // Adjustment requires a tracked axial line to lay the width lines against and is
            // skipped for imported positions.
            if (this._referenceTransLineProbe.AdjustWidthPointsRelativeToLine && this.TrackedLine is not null && !arePositionsImported)
            {
                // Fix point that is on the wrong side, points must always be clockwise from line's normal.
                ITransLineLayoutService layoutService = this._referenceTransLineProbe.LayoutService;

                for (int i = 0; i < this._trackedWidthLines.Length; i++)
                {
                    Line3D? widthLine = this._trackedWidthLines[i];
                    if (widthLine is not null)
                    {
                        // The layout service repositions each line using its index, the total
                        // count and whether the lines lie over the end points; null lines stay
                        // null.
                        Line3D adjusted = layoutService.PlaceWidthLineAtIndex(this.TrackedLine.Value, widthLine.Value,
                            i, this._trackedWidthLines.Length, this._referenceTransLineProbe.AreWidthLinesOverEndPoints);
                        this._trackedWidthLines[i] = adjusted;
                    }
                }
            }

            // The locator works on the adjusted lines, because adjustment runs before this step.
            if (this._minWidthLocator is not null)
            {
                this.MinWidthLine = this._minWidthLocator.GetMinWidthLine3D(this.TrackedWidthLines,
                    out MinWidthLocatorResult locatorResult);
                this._minWidthLineNormalDistance = locatorResult.NormalDistance;
            }
            else
            {
                // Locator can be null when another model creates this probe model, or when the model
                // specifically does not use a locator.
                // When averaging physically takes place, determining the minWidthLine at a later stage
                // by using the longest track is counter productive, due to possible tensile tracker pre- & post-corrections.
                // Pre-correction: tensile tracker points arbitrarily driven into 'wrong' positions by pull out
                // leading to a point of a track suddenly being the shortest/longest track per coincidence.
                bool widthValuesAveraged = this.AreWidthValuesAveraged();
                // Null lines are ranked with double.MaxValue, so any existing line wins over a
                // missing one; while averaging is active no single line is chosen.
                Line3D? minWidthLine = widthValuesAveraged
                    ? null
                    : this._trackedWidthLines.MinBy(item => item is null ? double.MaxValue : item.Value.Length);
                this.MinWidthLine = minWidthLine;
                this._minWidthLineNormalDistance = null;
            }

            // Appended only after MinWidthLine and the normal distance are set, so the history
            // receives the fully updated probe.
            this._probeDataHistory?.AddProbeValues(this);
            // Must match the number of points this probe consumed so the caller can continue with
            // the next probe's points.
            return nextPointIndex + (2 * this._trackedWidthLines.Length);
        }

        /// <summary>
        /// Mirrors the point layout of UpdatePositionsImpl. The tensile tracker adds its reset
        /// points, the base class handles the axial points, and the current width line endpoints
        /// are written back so the tracker continues from the adjusted positions. It returns the
        /// same next index as UpdatePositionsImpl.
        /// </summary>
        protected internal override int UpdateTrackerPoints(IList<Point3D?> movedPoints, IList<Point3D?> resetPoints, ICollection<int> clearIndexes)
        {
            if (movedPoints is null)
            {
                throw new ArgumentNullException(nameof(movedPoints));
            }

            // Without a tensile tracker, no reset points are added here.
            this._tensileTracker?.GetPointsToReset(resetPoints);

            int nextPointIndex = this._referenceTransLineProbe.IsAxialLineTracked 
                ? base.UpdateTrackerPoints(movedPoints, resetPoints, clearIndexes) : 0;

            // Points are written back only when adjustment is enabled and an axial line exists; a
            // null width line leaves its two slots untouched.
            if (this._referenceTransLineProbe.AdjustWidthPointsRelativeToLine && this.TrackedLine.HasValue)
            {
                for (int i = 0; i < this._trackedWidthLines.Length; i++)
                {
                    Line3D? widthLine = this._trackedWidthLines[i];
                    if (widthLine is not null)
                    {
                        int point = nextPointIndex + (i * 2);
                        int pointPlus1 = point + 1;
                        movedPoints[point] = widthLine.Value.Pt0;
                        movedPoints[pointPlus1] = widthLine.Value.Pt1;
                    }
                }
            }

            return nextPointIndex + (2 * this._trackedWidthLines.Length);
        }

        /// <summary>
        /// Returns the tracked lines directly when there is no motion remover or every line is
        /// null. Otherwise it maps each endpoint through the inverse transform once and reuses the
        /// result until the next position update clears it.
        /// </summary>
        public IReadOnlyList<Line3D?> GetDisplayWidthLines()
        {
            if (this.MotionRemover is not null && this._displayWidthLines is null && this.TrackedWidthLines.Any(pt => pt.HasValue))
            {
                // For display only. Apply inverse transform (to account the effect before motion remover transform to line)
                // to recreate the accompanying width lines of the axial line.
                this._displayWidthLines = this.TrackedWidthLines.ConvertAllToArray(item => TrackedProbe.NullablePointsToLine(
                    this.MotionRemover.InverseTransform(item?.Pt0), this.MotionRemover.InverseTransform(item?.Pt1)));
            }

            return this._displayWidthLines ?? this.TrackedWidthLines;
        }

        /// <summary>
        /// Yields the base positions, then two endpoints per width line taken from the display
        /// lines. A missing line yields two nulls, so the number of positions stays fixed.
        /// </summary>
        public override IEnumerable<Point3D?> EnumerateRawPositions()
        {
            foreach (var item in base.EnumerateRawPositions())
            {
                yield return item;
            }

            foreach (var line in this.GetDisplayWidthLines())
            {
                var widthLine = line;
                yield return widthLine?.Pt0;
                yield return widthLine?.Pt1;
            }
        }

        /// <summary>
        /// IsAveraged is set only when the probe type allows averaging for this value type, widths
        /// are currently averaged and the caller has not asked to ignore averaging; Value applies
        /// the same rule.
        /// </summary>
        public override ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny)
        {
            var result = new ComputedValue()
            {
                IsAveraged = Probe.CanValueTypeBeAveraged(this.Type, valueType) && this.WidthValuesAveraged && !ignoreAveragingIfAny,
                Value = this.GetCurrentTransLineValueInternal(valueType, ignoreAveragingIfAny),
            };
            return result;
        }

        /// <summary>
        /// Script access never ignores averaging, so while averaging is active the Min and Max
        /// properties report the average.
        /// </summary>
        double? IScriptTransLineProbe.MinTransStrainPercent => this.GetCurrentTransLineValueInternal(ComputedValueType.MinTransStrainPercent, false);
        double? IScriptTransLineProbe.MaxTransStrainPercent => this.GetCurrentTransLineValueInternal(ComputedValueType.MaxTransStrainPercent, false);
        double? IScriptTransLineProbe.AverageTransStrainPercent => this.GetCurrentTransLineValueInternal(ComputedValueType.AverageTransStrainPercent, false);
        double? IScriptTransLineProbe.MinWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.MinWidth, false);
        double? IScriptTransLineProbe.MaxWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.MaxWidth, false);
        double? IScriptTransLineProbe.AverageWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.AverageWidth, false);
        double? IScriptTransLineProbe.MinDeltaWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.MinDeltaWidth, false);
        double? IScriptTransLineProbe.MaxDeltaWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.MaxDeltaWidth, false);
        double? IScriptTransLineProbe.AverageDeltaWidth => this.GetCurrentTransLineValueInternal(ComputedValueType.AverageDeltaWidth, false);
        double? IScriptTransLineProbe.PoissonsRatio => this.GetCurrentTransLineValueInternal(ComputedValueType.PoissonsRatio, false);
        double? IScriptTransLineProbe.RValue => this.GetCurrentTransLineValueInternal(ComputedValueType.RValue, false);
        double? IScriptTransLineProbe.MinWidthPrecisionNormal => this.GetCurrentTransLineValueInternal(ComputedValueType.MinWidthPrecisionNormal, false);
        double? IScriptTransLineProbe.MinWidthPrecisionEuclidean => this.GetCurrentTransLineValueInternal(ComputedValueType.MinWidthPrecisionEuclidean, false);

        /// <summary>
        /// The two thresholds bound the axial strain accepted by ComputeRValue; the window size is
        /// the minimum number of history samples ComputePoissonsRatio needs.
        /// </summary>
        public double AdvancedValueLowerStrainThresholdPercent => (double)this._referenceTransLineProbe.AdvancedValueLowerStrainThresholdPercent;
        public double AdvancedValueUpperStrainThresholdPercent => (double)this._referenceTransLineProbe.AdvancedValueUpperStrainThresholdPercent;
        public int SmoothingWindowSize => this._referenceTransLineProbe.AdvancedValueSmoothingWindowSize;

        /// <summary>
        /// Intended for use only when the computed value exists, otherwise it will throw an exception.
        /// </summary>
        public double? GetCurrentTransLineValueInternal(ComputedValueType valueType, bool ignoreAveraging)
        {
            // Axial line value types are answered by the base line logic; only transverse types
            // reach the switch below.
            if (LineProbe.LineValueTypes(this.ReferenceLineProbe.StrainValuesSupported, this.ReferenceProbe.Is3D,
                this.ReferenceProbe.DerivativesComputed).Contains(valueType))
            {
                return this.GetCurrentLineValueInternal(valueType);
            }

            // Under averaging, the min and max of width, transverse strain and delta width
            // collapse to their average; average, ratio and precision types are not affected.
            var averagingConditionMet = ignoreAveraging ? false : this.WidthValuesAveraged;
            return valueType switch
            {
                ComputedValueType.MinTransStrainPercent => averagingConditionMet ? this._cachedAverageTransStrainPercent.Value : this._cachedMinTransStrainPercent.Value,
                ComputedValueType.MaxTransStrainPercent => averagingConditionMet ? this._cachedAverageTransStrainPercent.Value : this._cachedMaxTransStrainPercent.Value,
                ComputedValueType.MinWidth => averagingConditionMet ? this._cachedAverageWidth.Value : this._cachedMinWidth.Value,
                ComputedValueType.MaxWidth => averagingConditionMet ? this._cachedAverageWidth.Value : this._cachedMaxWidth.Value,
                ComputedValueType.MinDeltaWidth => averagingConditionMet ? this._cachedAverageDeltaWidth.Value : this._cachedMinDeltaWidth.Value,
                ComputedValueType.MaxDeltaWidth => averagingConditionMet ? this._cachedAverageDeltaWidth.Value : this._cachedMaxDeltaWidth.Value,
                ComputedValueType.AverageTransStrainPercent => this._cachedAverageTransStrainPercent.Value,
                ComputedValueType.AverageWidth => this._cachedAverageWidth.Value,
                ComputedValueType.AverageDeltaWidth => this._cachedAverageDeltaWidth.Value,
                ComputedValueType.PoissonsRatio => this._cachedPoissonsRatio.Value,
                ComputedValueType.RValue => this._cachedRValue.Value,
                ComputedValueType.MinWidthPrecisionNormal => this._cachedMinWidthPrecisionNormal.Value,
                ComputedValueType.MinWidthPrecisionEuclidean => this._cachedMinWidthPrecisionEuclidean.Value,
                _ => throw new ArgumentOutOfRangeException(nameof(valueType), valueType, "Output value type not supported for " + this.Id + " probe.")
            };
        }

        /// <summary>
        /// Produces one width per reference width line, with null for a missing line. The nullable
        /// Min, Max and Average skip nulls and return null when every entry is null.
        /// </summary>
        private IEnumerable<double?> ComputeAbsoluteWidths()
        {
            // Without a maintained t0, each width is the raw tracked length divided by the width
            // correction factor.
            if (this._referenceTransLineProbe.MaintainedT0 is null)
            {
                return this.TrackedWidthLines.Select(line =>
                {
                    double? width = line?.Length;
                    return width / this._valueConverter.WidthCorrectionFactor;
                });
            }

            // With a maintained t0, each width is t0 scaled by that line's strain. For example, t0
            // 10 and 5% strain give 10 × 1.05 = 10.5, and a null strain gives a null width.
            return this.ReferenceWidthLines.Select((refWidthLine, i) =>
            {
                double refMinWidth = (double)this._referenceTransLineProbe.MaintainedT0.Value;
                double? strainFactor = 1.0 + (TrackedLineProbe.ComputeStrainPercent(
                    refWidthLine, this.TrackedWidthLines[i]) * 0.01);
                return refMinWidth * strainFactor;
            });
        }

        /// <summary>
        /// Pairs each reference width line with the tracked line at the same index; neither t0 nor
        /// the correction factor affects strain.
        /// </summary>
        private IEnumerable<double?> ComputeWidthStrains()
        {
            return this.ReferenceWidthLines.Select((refWidthLine, i) =>
                TrackedLineProbe.ComputeStrainPercent(refWidthLine, this.TrackedWidthLines[i]));
        }

        private IEnumerable<double?> ComputeWidthDeltaLengths()
        {
            // Without a maintained t0, the delta is the length change divided by the width
            // correction factor, and it is null if either line is missing.
            if (this._referenceTransLineProbe.MaintainedT0 is null)
            {
                return this.ReferenceWidthLines.Select((refWidthLine, i) =>
                {
                    double? widthLength = this.TrackedWidthLines[i]?.Length - refWidthLine?.Length;
                    return widthLength / this._valueConverter.WidthCorrectionFactor;
                });
            }

            // With a maintained t0, the delta is t0 times the strain fraction. For example, t0 10
            // and -2% strain give -0.2.
            return this.ReferenceWidthLines.Select((refWidthLine, i) =>
            {
                double refMinWidth = (double)this._referenceTransLineProbe.MaintainedT0.Value;
                double? strainPercent = TrackedLineProbe.ComputeStrainPercent(refWidthLine,
                    this.TrackedWidthLines[i]);
                return strainPercent is null ? (double?)null : refMinWidth * strainPercent.Value * 0.01;
            });
        }

        /// <summary>
        /// Width values are averaged while the absolute average transverse strain is below the probe's configured
        /// Abs. Strain Percent Threshold for averaging (e.g. 10%).
        /// Implemented within tracked probe rather than value converter, because it's likely that the whole tracked probe model
        /// needs to be converted and it's not feasible to always refer back to the reference model and its threshold value.
        /// </summary>
        private bool AreWidthValuesAveraged()
        {
            // With no threshold configured, widths are never averaged.
            var strainPercentThreshold = this._referenceTransLineProbe.AverageUntilAbsStrainPercentReached;
            if (strainPercentThreshold is null)
            {
                return false;
            }

            // Reads the cached average strain, so the averaging decision follows the current width
            // strains and returns false when no strain can be computed.
            double? strainPercent = this._cachedAverageTransStrainPercent.Value;
            if (strainPercent is null)
            {
                return false;
            }

            // For example, with a threshold of 10 an average strain of -4 gives averaging, while
            // -10 or beyond ends it.
            return Math.Abs(strainPercent.Value) < (double)strainPercentThreshold;
        }

        /// <summary>
        /// These aggregate methods feed the caches; the nullable LINQ aggregates ignore null
        /// entries.
        /// </summary>
        private double? ComputeMinWidth() => this.ComputeAbsoluteWidths().Min();

        private double? ComputeMaxWidth() => this.ComputeAbsoluteWidths().Max();

        private double? ComputeAverageWidth() => this.ComputeAbsoluteWidths().Average();

        private double? ComputeMinTransStrainPercent() => this.ComputeWidthStrains().Min();

        private double? ComputeMaxTransStrainPercent() => this.ComputeWidthStrains().Max();

        private double? ComputeAverageTransStrainPercent() => this.ComputeWidthStrains().Average();

        private double? ComputeMinDeltaWidth() => this.ComputeWidthDeltaLengths().Min();

        private double? ComputeMaxDeltaWidth() => this.ComputeWidthDeltaLengths().Max();

        private double? ComputeAverageDeltaWidth() => this.ComputeWidthDeltaLengths().Average();

        /// <summary>
        /// Returns the negated ratio of the transverse strain slope to the axial strain slope over
        /// time, both fitted over the history up to the current timestamp.
        /// </summary>
        private double? ComputePoissonsRatio()
        {
            if (this.TimeStampSeconds is null || this._probeDataHistory is null)
                return null;

            (List<double> sampleTimestamps, List<double> uniStrains, List<double> transStrains) =
                this._probeDataHistory.GetHistory(this.TimeStampSeconds.Value);

            // Fewer samples than the smoothing window size give null.
            if (sampleTimestamps.Count < this.SmoothingWindowSize)
                return null; // avoid extreme slopes due to initial outliers, cannot be filtered via OLS

            // https://en.wikipedia.org/wiki/Ordinary_least_squares#Simple_linear_regression_model
            // https://mathworld.wolfram.com/LeastSquaresFitting.html
            var uniStrainSlope = LinearRegression.Fit(sampleTimestamps, uniStrains).Item2;
            // Item2 of each fit is used as the slope of strain over time.
            var transStrainSlope = LinearRegression.Fit(sampleTimestamps, transStrains).Item2;

            // A NaN slope from either fit gives null rather than a NaN ratio.
            if (double.IsNaN(uniStrainSlope) || double.IsNaN(transStrainSlope))
                return null;

            // For example, an axial slope of 0.5 and a transverse slope of -0.15 give -(-0.15) /
            // 0.5 = 0.3.
            return -transStrainSlope / uniStrainSlope; // minus to make output of "material laws"
        }

        /// <summary>
        /// Computes ln(trackedWidth / refWidth) divided by ln(refLength·refWidth /
        /// (trackedLength·trackedWidth)), using the axial lengths and the average width-line
        /// lengths.
        /// </summary>
        private double? ComputeRValue()
        {
            double? refLength = this.ReferenceLine?.Length;
            double? trackedLength = this.TrackedLine?.Length;
            // The axial strain only gates the calculation: a missing length, a missing strain, or
            // a strain magnitude outside the lower and upper thresholds gives null.
            double? output = TrackedLineProbe.ComputeStrainPercent(refLength, trackedLength);

            // values must be non-zero, not only because the numerator would be ln 0 = -∞ but
            // because the denominator would be 0 and result of division would be -∞.
            if (refLength is null || trackedLength is null || output is null
                || Math.Abs(output.Value) < (double)this._referenceTransLineProbe.AdvancedValueLowerStrainThresholdPercent
                || Math.Abs(output.Value) > (double)this._referenceTransLineProbe.AdvancedValueUpperStrainThresholdPercent)
            {
                return null; // Must be > 0
            }

            // R value requires averaged width values when minWidthLine is unusable
            // due to minWidthLine being dependent on the longest width for averaging probe models.
            double? refWidth = this.ReferenceWidthLines.Average(line => line?.Length);
            // The nullable averages skip missing lines and are null only if every line on that
            // side is missing.
            double? trackedWidth = this.TrackedWidthLines.Average(line => line?.Length);

            if (refWidth is null || trackedWidth is null)
            {
                return null;
            }

            // For example, ref length 100, tracked length 120, ref width 10 and tracked width 9
            // give ln(0.9) ≈ -0.1054 over ln(1000 / 1080) ≈ -0.0770, so about 1.37.
            double rValue = Math.Log(trackedWidth.Value / refWidth.Value);
            double denominator = Math.Log(refLength.Value * refWidth.Value / (trackedLength.Value * trackedWidth.Value));
            return rValue / denominator;
        }

        /// <summary>
        /// Reports the locator's normal distance as a precision figure, either in corrected units
        /// or scaled to the maintained t0.
        /// </summary>
        private double? ComputeMinWidthPrecisionNormal()
        {
            // tracked track length compared to ref fixed distance AND width length.
            // to determine proportional difference of distance and length.
            if (this._referenceTransLineProbe.MaintainedT0 is null || this._minWidthLineNormalDistance is null)
            {
                // This branch also covers a null distance, which gives null.
                return this._minWidthLineNormalDistance / this._valueConverter.WidthCorrectionFactor;
            }

            // The average reference width is left uncorrected, like the raw normal distance, so
            // the correction factor cancels out of the ratio.
            double? widthLength = this.ReferenceWidthLines.Average(line => line?.Length);

            // For example, a normal distance of 0.05 over an average reference width of 5 gives
            // 0.01; with t0 12 the result is 0.12.
            double? relativePrecision = this._minWidthLineNormalDistance / widthLength;

            double minWidthRefLength = (double)this._referenceTransLineProbe.MaintainedT0.Value;
            return minWidthRefLength * relativePrecision;
        }

        /// <summary>
        /// Same scheme as the normal precision but uses the length of MinWidthLine, so it is null
        /// whenever no minimum width line was chosen.
        /// </summary>
        private double? ComputeMinWidthPrecisionEuclidean()
        {
            // tracked track length compared to ref fixed distance AND width length.
            // to determine proportional difference of distance and length.
            if (this._referenceTransLineProbe.MaintainedT0 is null || this.MinWidthLine is null)
            {
                // Without a maintained t0, the line length divided by the width correction factor
                // is returned directly.
                return this.MinWidthLine?.Length / this._valueConverter.WidthCorrectionFactor;
            }

            double? widthLength = this.ReferenceWidthLines.Average(line => line?.Length);

            // For example, a min width line of length 4.8 over an average reference width of 5
            // gives 0.96; with t0 12 the result is 11.52.
            double? relativePrecision = this.MinWidthLine.Value.Length / widthLength;

            double minWidthRefLength = (double)this._referenceTransLineProbe.MaintainedT0.Value;
            return minWidthRefLength * relativePrecision;
        }
    }
}
