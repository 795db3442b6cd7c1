/*
 * Keeps a working copy of a crack probe's guiding line and reference width lines, which callers
 * can read, overwrite and adjust. The lines are exchanged with callers as a flat list of points,
 * with each width line taking two consecutive slots (Pt0, Pt1). AdjustReference works in a fixed
 * order: it may first move the guiding line to the specimen center, and it may then refit the line
 * from detected edges. Either step that succeeds rebuilds the width lines from the new guiding
 * line. Thresholds and interpolation degree are read straight from the wrapped probe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MoreLinq;

namespace Privenex.Domain.Probes.ComputedReference;

public class ComputedCrackProbe : ComputedReferenceProbe
{
    public Line3D GuidingLine { get; private set; }
    /// <summary>
    /// One entry per width line; an entry is null when either of its two points was missing in the
    /// last update.
    /// </summary>
    private readonly Line3D?[] _referenceWidthLines;
    private readonly CrackProbe _probe;
    public IReadOnlyList<Line3D?> ReferenceWidthLines => _referenceWidthLines;

    public ComputedCrackProbe(CrackProbe probe) : base(probe)
    {
        _probe = probe ?? throw new ArgumentNullException(nameof(probe));
        // Casting to nullable lets entries be cleared later; ToArray gives this object its own
        // array, separate from the probe's list.
        _referenceWidthLines = _probe.ReferenceWidthLines.Cast<Line3D?>().ToArray();
        GuidingLine = _probe.GuidingLine;
    }

    public bool UseAbsoluteThreshold => _probe.UseAbsoluteThreshold;

    public int InterpolationDegree => _probe.InterpolationDegree;

    /// <summary>
    /// Absolute mode returns the extension start/end thresholds; otherwise it returns the strain
    /// thresholds in percent.
    /// </summary>
    public (decimal startThreshold, decimal endThreshold) GetThresholdRange(bool useAbsoluteThreshold)
    {
        return useAbsoluteThreshold
            ? (_probe.CrackAbsoluteExtensionStartThreshold, _probe.CrackAbsoluteExtensionEndThreshold)
            : (_probe.CrackStrainStartThresholdPercent, _probe.CrackStrainEndThresholdPercent);
    }

    /// <summary>
    /// Imported data reserves two slots more than the base count.
    /// </summary>
    public override int GetReferencePointCount(bool isImportedData = false)
    {
        int count = base.GetReferencePointCount(isImportedData);
        return isImportedData ? count + 2 : count;
    }

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        // The check uses the count without imported data, so the caller's list must be sized for
        // that count.
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < ReferenceWidthLines.Count; i++)
        {
            int start = 2 * i;

            referencePoints[start] = ReferenceWidthLines[i]?.Pt0;
            referencePoints[start + 1] = ReferenceWidthLines[i]?.Pt1;
        }

        return 2 * ReferenceWidthLines.Count;
    }

    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < _referenceWidthLines.Length; i++)
        {
            int start = 2 * i;

            Point3D? start1 = referencePoints[start];
            Point3D? end1 = referencePoints[start + 1];

            // A line is rebuilt only when both endpoints are present, so a single missing point
            // drops the whole line.
            if (start1 != null && end1 != null)
            {
                _referenceWidthLines[i] = new Line3D(start1.Value, end1.Value);
            }
            else
            {
                _referenceWidthLines[i] = null;
            }
        }

        return 2 * _referenceWidthLines.Length;
    }

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration,
        IValueConverter valueConverter,
        ISpecimenAiDetectionService aiDetectionService,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        bool wasAdjusted = false;

        // The AI step runs first, so any edge fit below starts from the width lines it produced.
        if (_probe.ProbeDetectionOptions.DetectAtStart)
        {
            wasAdjusted = TryAdjustGuidingLineAndWidthLinesToSpecimenCenter(calibration, aiDetectionService);
        }

        // With edge detection off, the result of the AI step alone is returned.
        if (!_probe.DetectEdgesAtStart)
        {
            return wasAdjusted;
        }

        // The OR keeps a true from the AI step even when the edge fit fails.
        wasAdjusted |=
            TryAdjustGuidingLineAndWidthLinesFromEdgeDetection(referenceCameraImages, calibration);

        return wasAdjusted;
    }

    private bool TryAdjustGuidingLineAndWidthLinesToSpecimenCenter(IDisplayCoordinatesMapper calibration,
        ISpecimenAiDetectionService aiDetectionService)
    {
        Line3D? movedGuidingLine = aiDetectionService.MoveLineToSpecimenCenter(calibration, _probe.GuidingLine);
        if (movedGuidingLine == null)
        {
            return false;
        }

        // Moving to the specimen center keeps the configured uniform width, while the edge fit
        // supplies its own measured width.
        UpdateGuidingLineAndWidthLines(movedGuidingLine.Value, (double)_probe.UniformWidth);

        return true;
    }

    private bool TryAdjustGuidingLineAndWidthLinesFromEdgeDetection(
        IReadOnlyList<CameraImageB> referenceCameraImages, IDisplayCoordinatesMapper calibration)
    {
        // The current width lines and the start offset are passed to the fit, and the measured
        // uniform width comes back through the out parameter.
        Line3D? newGuidingLine = EdgeDetectionService.FitLineToDetectedClosestEdge(_probe.EdgeDetection,
            referenceCameraImages, ReferenceWidthLines, calibration,
            (double)_probe.StartOffset, out double uniformWidth);

        if (newGuidingLine == null)
        {
            return false;
        }

        UpdateGuidingLineAndWidthLines(newGuidingLine.Value, uniformWidth);

        return true;
    }

    private void UpdateGuidingLineAndWidthLines(Line3D guidingLine, double uniformWidth)
    {
        GuidingLine = guidingLine;
        // Only as many entries as the probe returns are overwritten; any other entries keep their
        // previous lines.
        var uniformWidthLines = _probe.GetUniformWidthLines(GuidingLine, uniformWidth);
        for (int i = 0; i < uniformWidthLines.Length; i++)
        {
            _referenceWidthLines[i] = uniformWidthLines[i];
        }
    }
}
