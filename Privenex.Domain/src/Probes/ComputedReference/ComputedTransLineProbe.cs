/*
 * Works out the reference state of a transverse line probe. It keeps its own copy of the probe's
 * width lines, reads most settings from the wrapped probe, and leaves the axial line to the base
 * class. Reference points travel as a flat list: the axial line's points come first when that line
 * is tracked, then each width line adds two points. CopyReferencePointsTo and
 * UpdateReferencePointsFrom write and read that same layout. AdjustReference refines the axial
 * line through the base class, then rebuilds or edge-adjusts the width lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Vibrography;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Tracking.ShapeFitting;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Probes.ComputedReference
{
    /// <summary>
    /// Represent the specified <see cref="TransLineProbe"/> in the undistorted image coordinates,
    /// considering the current tracking and strain calculation state.
    /// </summary>
    public class ComputedTransLineProbe : ComputedLineProbe
    {
        private readonly TransLineProbe _probe;
        /// <summary>
        /// A null entry marks a width line without both end points. AdjustReference replaces this
        /// array wholesale, and UpdateReferencePointsFrom edits it in place.
        /// </summary>
        private Line3D?[] _referenceWidthLines;

        public IReadOnlyList<Line3D?> ReferenceWidthLines => _referenceWidthLines;

        public ComputedTransLineProbe(TransLineProbe probe)
            : base(probe)
        {
            _probe = probe ?? throw new ArgumentNullException("probe");

            _referenceWidthLines = probe.ReferenceWidthLines.ToArray();
            // Set only when the probe keeps its width; otherwise null, even if a uniform width
            // exists.
            MaintainedT0 = probe.IsWidthMaintained ? probe.UniformWidth : null;
        }

        public decimal? MaintainedT0 { get; }

        /// <summary>
        /// These settings are read from the probe on each access, unlike the width lines and
        /// MaintainedT0, which are captured by the constructor.
        /// </summary>
        public ITransLineLayoutService LayoutService => _probe.LayoutService;
        public bool AdjustWidthPointsRelativeToLine => _probe.AdjustWidthPointsRelativeToLine;
        public bool IsAxialLineTracked => _probe.IsAxialLineTracked;
        public bool AreWidthLinesOverEndPoints => _probe.AreWidthLinesOverEndPoints;

        public decimal? AverageUntilAbsStrainPercentReached => _probe.AverageUntilAbsStrainPercentReached;
        public decimal AdvancedValueLowerStrainThresholdPercent => _probe.AdvancedValueLowerStrainThresholdPercent;
        public decimal AdvancedValueUpperStrainThresholdPercent => _probe.AdvancedValueUpperStrainThresholdPercent;
        public int AdvancedValueSmoothingWindowSize => _probe.AdvancedValueSmoothingWindowSize;

        internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
        {
            // If the base wrote k axial points, width line i goes to slots k+2i and k+2i+1. For
            // example, k = 2 with three width lines fills slots 2 to 7 and returns 8. Without
            // axial tracking the width lines start at slot 0, and the list must already have
            // enough slots.
            var index = IsAxialLineTracked ? base.CopyReferencePointsTo(referencePoints) : 0;

            for (var i = 0; i < ReferenceWidthLines.Count; i++)
            {
                var p = index + 2 * i;
                referencePoints[p] = ReferenceWidthLines[i]?.Pt0;
                referencePoints[p + 1] = ReferenceWidthLines[i]?.Pt1;
            }

            return index + 2 * ReferenceWidthLines.Count;
        }

        /// <returns>Count of points</returns>
        internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
        {
            // set back changed reference points to display
            var index = IsAxialLineTracked ? base.UpdateReferencePointsFrom(referencePoints) : 0;

            for (var i = 0; i < _referenceWidthLines.Length; i++)
            {
                var p = index + 2 * i;

                var pt0 = referencePoints[p];
                var pt1 = referencePoints[p + 1];

                // A width line is rebuilt only when both of its points are present; one missing
                // point drops the whole line.
                if (pt0.HasValue && pt1.HasValue)
                    _referenceWidthLines[i] = new Line3D(pt0.Value, pt1.Value);
                else
                    _referenceWidthLines[i] = null;
            }

            return index + 2 * _referenceWidthLines.Length;
        }

        internal override bool AdjustReference(IDisplayCoordinatesMapper calibration, IValueConverter valueConverter,
            Probes.Services.ISpecimenAiDetectionService aiDetectionService,
            IReadOnlyList<CameraImageB> referenceCameraImages, IReadOnlyList<CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
        {
            var axialLineModified = base.AdjustReference(calibration, valueConverter, aiDetectionService,
                referenceCameraImages, cameraModels, cameraRoIs);

            // No width line can be placed without an axial line, so all of them are cleared.
            if (ReferenceLine == null)
            {
                for (var i = 0; i < _referenceWidthLines.Length; i++)
                    _referenceWidthLines[i] = null;

                return axialLineModified;
            }

            // Without edge detection, the width lines are regenerated only when the axial line
            // moved, keeping the same count and the uniform width; otherwise they are left as they
            // are.
            if (!_probe.DetectEdgesAtStart)
            {
                if (axialLineModified)
                    _referenceWidthLines =
                        _probe.GetWidthLines(ReferenceLine.Value, _referenceWidthLines.Length, _probe.UniformWidth, valueConverter);

                return axialLineModified;
            }

            if (_probe.AlignAxialLine)
            {
                // The search width comes from the current width lines, falling back to the uniform
                // width when none of them is valid.
                var width = GetWidthForEdgeDetection(valueConverter);
                var newLine = EdgeDetectionService.MoveWorldLineIntoEdgeAxis(_probe.EdgeDetection, referenceCameraImages, calibration,
                    ReferenceLine.Value,
                    width);

                ReferenceLine = newLine;
                axialLineModified = true;
            }

            // Update width lines based on the axial line state
            if (axialLineModified)
                _referenceWidthLines =
                    _probe.GetWidthLines(ReferenceLine.Value, _referenceWidthLines.Length, _probe.UniformWidth, valueConverter);

            // Edge adjustment runs on every width line, including lines just regenerated above,
            // because ReferenceWidthLines reads the current array.
            _referenceWidthLines = EdgeDetectionService.CreateEdgeAdjustedWorldLines(_probe.EdgeDetection, referenceCameraImages, calibration,
                ReferenceWidthLines,
                _probe.AlignDetectedEdges);

            // Both width line tracking and edge detection modifies width lines
            return true;
        }

        internal TrackedTransLineProbeDataHistory CreateHistory(bool isRealTimeUsage)
        {
            // Offline use always gets a history. Real-time use gets one only when a computed value
            // type belongs to RelatedValueTypes; otherwise it gets null, which callers must
            // accept.
            if (!isRealTimeUsage)
                return new TrackedTransLineProbeDataHistory();

            var hasRelatedCTs = ComputedValueTypes.Intersect(TrackedTransLineProbeDataHistory.RelatedValueTypes).Any();

            return hasRelatedCTs ? new TrackedTransLineProbeDataHistory() : null;
        }

        internal MinWidthLocator CreateMinWidthLocator()
        {
            // Do not find min width if there are not enough width lines
            var validWidthLines = ReferenceWidthLines.Count(item => item.HasValue);

            // The locator needs at least PrecisionValueNumberOfPoints valid width lines and a
            // requested min-width precision value. For example, four valid lines with five points
            // required gives null.
            var hasRequiredNumberOfPoints = !(validWidthLines < _probe.PrecisionValueNumberOfPoints);
            var requiresLocator = _probe.ComputedValueTypes.Contains(ComputedValueType.MinWidthPrecisionNormal)
                                  || _probe.ComputedValueTypes.Contains(ComputedValueType.MinWidthPrecisionEuclidean);

            if (!hasRequiredNumberOfPoints || !requiresLocator)
                return null;

            var options = new MinWidthLocatorOptions
            {
                PolynomialDegree = _probe.PrecisionValuePolynomialDegree,
                NumberOfPoints = _probe.PrecisionValueNumberOfPoints,
                SkipMissingAndBoundaryPoints = _probe.PrecisionValueSkipMissingAndBoundaryPoints
            };

            var mtfVectorField = MinWidthLocator.CreateFor3D(ReferenceWidthLines);
            mtfVectorField.Options = options;
            return mtfVectorField;
        }

        /// <summary>
        /// Returns the average width of all width lines.
        /// But not exactly, since the axial line and width line union could have different distances.
        /// </summary>
        private double GetWidthForEdgeDetection(IValueConverter valueConverter)
        {
            // Each valid line's length is divided by the converter's width correction factor
            // before averaging. For example, lengths 10 and 12 with factor 2 give (5 + 6) / 2 =
            // 5.5.
            var widthSum = 0d;
            var widthsCount = 0;

            foreach (var width in _referenceWidthLines)
                if (width != null)
                {
                    widthSum += width.Value.Length / valueConverter.WidthCorrectionFactor;
                    widthsCount++;
                }

            return widthsCount > 0 ? widthSum / widthsCount : (double)_probe.UniformWidth;
        }

        public TransLineTensileTracker TryCreateTensileTracker(IValueConverter valueConverter)
        {
            return TransLineTensileTracker.TryCreate(IsAxialLineTracked, GetReferencePointCount(false), _probe.TensileTrackerOptions, valueConverter, Is3D);
        }
    }
}
