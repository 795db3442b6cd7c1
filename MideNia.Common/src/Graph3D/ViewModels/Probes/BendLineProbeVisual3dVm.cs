/*
 * Draws a bend line probe as a guiding line split into colored segments at its inner points, with
 * optional vectors. The constructor sets segment colors, the color scale and value-range settings,
 * then sizes the segments for InnerPoints.Count + 2 points. Reference updates reset the name,
 * line, range settings and segments, and clear vectors. Tracked updates scale the line and inner
 * points against the reference, push segment values and ranges, and rebuild vectors through
 * HelixHelperExtensions.
 */
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.DataTypes;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Utils.Common.Extensions;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
    /// <summary>
    /// A ViewModel to hold a list of line segments in order to draw them in a 3D viewport.
    /// </summary>
    public class BendLineProbeVisual3dVm
        : SegmentedLineVisual3DVmBase, IReferenceProbeVisual3dVm<ReferenceBendLineProbeDto>, ITrackedProbeVisual3dVm<TrackedBendLineProbeDto>
    {
        public BendLineProbeVisual3dVm(
            ReferenceBendLineProbeDto referenceDto,
            IReadOnlyList<Color>? colorScale,
            IDisplayCoordinatesMapper coordinatesMapper)
            : base(
                  coordinatesMapper,
                  referenceDto.Id,
                  referenceDto.DisplayName,
                  referenceDto.InnerPoints.Count + 2,
                  Colors.BlueViolet)
        {
            // The null check runs only after the base constructor, so a null colorScale fails here
            // and not in the base.
            if (colorScale is null)
                throw new ArgumentNullException(nameof(colorScale));

            var colorConfig = new ExtremeLineColorConfig();
            SetSegmentColors(colorConfig.OriginalL0SegmentColor, colorConfig.OtherL0SegmentsColor);
            SetColorScale(colorScale);
            SetSegmentValueDistributionParameters(referenceDto);
            ReinitializeInnerSegments(referenceDto.InnerPoints.Count + 2);
        }

        public void SetSegmentValueDistributionParameters(ReferenceBendLineProbeDto referenceDto)
        {
            // Radius value types replace the DTO's scale type and custom limits with a Custom
            // range built from MaxRadius. For example, MaxRadius 50 gives 0..50 for absolute
            // radius and -50..50 for signed radius. Other types keep the DTO's scale type and
            // custom min/max.
            ScaleRangeType scaleType = referenceDto.ScaleType.ConvertTo<ScaleRangeType>();
            double minMapValue = referenceDto.CustomMinMapValue;
            double maxMapValue = referenceDto.CustomMaxMapValue;

            // The backend does currently not map any radius values or strain based on custom / local / global.
            // Instead it simply uses absolute (AbsoluteRadius / AbsoluteStrain) or relative (Radius / Strain) values.
            bool useSignedValue = referenceDto.SegmentValueType.IsRadius();
            if (useSignedValue)
            {
                scaleType = ScaleRangeType.Custom;
                minMapValue = referenceDto.SegmentValueType.IsAbsoluteRadius() ? 0.0 : -referenceDto.MaxRadius;
                maxMapValue = referenceDto.MaxRadius;
            }

            // Segment values are shown unless no segment value type is selected.
            SetSegmentValueParameters(
                scaleType,
                minMapValue,
                maxMapValue,
                showSegmentValues: referenceDto.SegmentValueType != ColoredSegmentValueTypeDto.None);
        }

        public void UpdateFrom(ReferenceBendLineProbeDto? referenceDto)
        {
            if (referenceDto is null)
                throw new ArgumentNullException(nameof(referenceDto));

            if (referenceDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");

            UpdateName(referenceDto.DisplayName);
            UpdatePositions(referenceDto.Line);

            SetSegmentValueDistributionParameters(referenceDto);

            // Null points are dropped, so the array passed to ReinitializeInnerSegments holds only
            // the points that are present.
            Point3D[] allPoints = SegmentedLineVisual3DVmBase.GetLineAndInnerPointsMerged(referenceDto.Line, referenceDto.InnerPoints)
                .Where(item => item.HasValue)
                .Select(item => item!.Value)
                .ToArray();
            ReinitializeInnerSegments(allPoints);

            // Any vectors left from an earlier tracked update are removed when reference data is
            // applied.
            ClearVectors();
        }

        public void UpdateFrom(TrackedBendLineProbeDto trackedDto, int scaleFactor, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (trackedDto is null)
                throw new ArgumentNullException(nameof(trackedDto));

            if (trackedDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");

            Line3D? scaledLine = ScaleHelper.GetScaledLine(
                trackedDto.ReferenceLine,
                trackedDto.TrackedLine,
                scaleFactor);
            UpdatePositions(scaledLine);

            // Inner points are scaled with the same factor as the line, so segment points and line
            // ends move consistently.
            IReadOnlyList<Point3D?> scaledInnerPoints = ScaleHelper.GetScaledPoints(
                trackedDto.ReferenceInnerPoints,
                trackedDto.TrackedInnerPoints,
                scaleFactor);

            // The tracked and reference lists are merged the same way, so GetDisplacementVectors
            // can pair them by index; lists of different lengths would throw there.
            Point3D?[] allPoints = SegmentedLineVisual3DVmBase.GetLineAndInnerPointsMerged(scaledLine, scaledInnerPoints);
            UpdateInnerSegments(allPoints, trackedDto.UnifiedRange, trackedDto.GlobalRange, trackedDto.LocalRange, null, null, trackedDto.SegmentValues);

            Point3D?[] allPointsReference = SegmentedLineVisual3DVmBase.GetLineAndInnerPointsMerged(trackedDto.ReferenceLine, trackedDto.ReferenceInnerPoints);
            // Only Displacement mode computes vectors here. Every other mode passes null, which
            // makes UpdateVectors clear the visual.
            var displacementVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
                ? HelixHelperExtensions.GetDisplacementVectors(allPoints, allPointsReference)
                : null;
            this.UpdateVectors(vectorOptionsDto, allPoints, displacementVectors);
        }
    }
}
