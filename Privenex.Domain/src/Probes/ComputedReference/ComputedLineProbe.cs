/*
 * Keeps a working copy of a line probe's single reference line, exchanged with callers as two
 * points: start, then end. If either point is missing, the line becomes null, and AdjustedL0
 * becomes null with it. AdjustReference, when detection at start is enabled, chooses circle-pair
 * detection in the reference images or an AI move to the specimen center, based on the type of the
 * options. A failed detection leaves the line unchanged.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Probes.ComputedReference;

public class ComputedLineProbe : ComputedReferenceProbe
{
    private readonly LineProbe _probe;

    public ComputedLineProbe(LineProbe probe) : base(probe)
    {
        _probe = probe;
        ReferenceLine = probe.ReferenceLine;
    }

    /// <summary>
    /// The protected setter lets derived classes replace the line.
    /// </summary>
    public Line3D? ReferenceLine { get; protected set; }

    /// <summary>
    /// Follows the current line, so it reflects updates and adjustments; it is null when the line
    /// has been cleared.
    /// </summary>
    public virtual double? AdjustedL0 => ReferenceLine?.Length;

    public bool StrainValuesSupported => _probe.StrainValuesSupported;

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        // A null line writes two null points.
        referencePoints[0] = ReferenceLine?.Pt0;
        referencePoints[1] = ReferenceLine?.Pt1;

        return 2;
    }
    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        Point3D? start = referencePoints[0];
        Point3D? end = referencePoints[1];

        // Both points must be present; one missing point clears the whole line.
        if (start != null && end != null)
        {
            ReferenceLine = new Line3D(start.Value, end.Value);
        }
        else
        {
            ReferenceLine = null;
        }

        return 2;
    }

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration,
        IValueConverter valueConverter,
        ISpecimenAiDetectionService aiDetectionService,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        IProbeDetectionOptions? detectionOptions = _probe.ProbeDetectionOptions;
        if (!detectionOptions.DetectAtStart)
        {
            return false;
        }

        // Detection starts from the probe's configured line, not from the current ReferenceLine,
        // so points set through UpdateReferencePointsFrom are not the starting point.
        var guidingLine = _probe.ReferenceLine;
        // Any detection option type other than these two throws NotSupportedException.
        Line3D? adjustedGuidingLine = detectionOptions switch
        {
            CirclePairDetectionOptions circleDetectionOptions
                => DetectCirclePair(valueConverter, calibration, referenceCameraImages, guidingLine,
                    circleDetectionOptions),
            SpecimenAiDetectionOptions => DetectSpecimen(aiDetectionService, calibration, guidingLine),
            _ => throw new NotSupportedException("Unexpected options type.")
        };

        if (adjustedGuidingLine == null)
        {
            return false;
        }

        ReferenceLine = adjustedGuidingLine.Value;

        return true;
    }

    private static Line3D? DetectSpecimen(ISpecimenAiDetectionService aiDetectionService,
        IDisplayCoordinatesMapper mapper, Line3D referenceLine)
    {
        return aiDetectionService.MoveLineToSpecimenCenter(mapper, referenceLine);
    }

    private static Line3D? DetectCirclePair(
        IValueConverter valueConverter,
        IDisplayCoordinatesMapper mapper,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        Line3D referenceLine,
        CirclePairDetectionOptions options)
    {
        // The radii and search distance are converted from physical units to pixels, while the
        // circle tolerance is already given in pixels.
        int minRadiusPx = valueConverter.ConvertLengthPhysicalToPx(options.CircleDetectionOptions.MinCircleRadius);
        int maxRadiusPx = valueConverter.ConvertLengthPhysicalToPx(options.CircleDetectionOptions.MaxCircleRadius);
        int maxDistPx = valueConverter.ConvertLengthPhysicalToPx(options.CircleDetectionOptions.MaxSearchDistance);
        var context = new CircleDetectionContext(minRadiusPx, maxRadiusPx, maxDistPx,
                options.CircleDetectionOptions.CircleTolerancePx,
                options.CircleDetectionOptions.LowContrast);
        // MaintainsL0 is passed through to the service along with the pixel limits.
        return CircleDetectionService.FindClosestWorldLinePoints(mapper, referenceCameraImages,
            referenceLine, context, options.MaintainsL0);
    }
}
