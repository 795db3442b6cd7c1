/*
 * Keeps a working copy of an extreme line probe's reference points and exposes them as a chain of
 * segments between neighbouring points. At construction, points that the mask leaves out become
 * null, unless all points are computed or the strain distribution is shown. A segment is null when
 * either of its endpoints is null. After UpdateReferencePointsFrom overwrites the points, L0
 * throws, because the configured length no longer describes them. AdjustReference, when detection
 * at start is enabled, moves the direction line to the specimen center and has the probe generate
 * a fresh set of points along it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Tracking.TensileTracker;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using MoreLinq;

namespace Privenex.Domain.Probes.ComputedReference;

public class ComputedExtremeLineProbe : ComputedReferenceProbe, ISegmentedLineProbe, IReadOnlyExtremeLineProbe, IReadOnlyLineLikeProbe
{
    public IReadOnlyList<Point3D?> ReferencePoints => _referencePoints;
    private readonly Point3D?[] _referencePoints;
    private readonly ExtremeLineProbe _probe;

    public ComputedExtremeLineProbe(ExtremeLineProbe probe) : base(probe)
    {
        _probe = probe ?? throw new ArgumentNullException(nameof(probe));
        // The array is sized from the probe's point list; CopyRelevantPoints then checks that size
        // against the probe's ReferencePointCount.
        _referencePoints = new Point3D?[probe.ReferencePoints.Count];
        CopyRelevantPoints(probe, _referencePoints);
    }

    private bool _referenceUpdated = false;

    /// <summary>
    /// n points form n-1 segments; for example, 5 points give 4 segments.
    /// </summary>
    int ISegmentedLineProbe.SegmentCount => ReferencePoints.Count - 1;

    public decimal? LinearStrainThresholdPercent => _probe.LinearStrainThresholdPercent;

    /// <summary>
    /// L0 is only valid until the first UpdateReferencePointsFrom call.
    /// </summary>
    public decimal L0
    {
        get
        {
            if (_referenceUpdated)
            {
                throw new InvalidOperationException("Reference has been updated, therefore L0 no longer holds true.");
            }

            return _probe.L0;
        }
    }

    public int ReferencePointCount => GetReferencePointCount();
    public int L0SegmentCount => _probe.L0SegmentCount;
    public int L0LineCount => _probe.L0LineCount;
    public int TotalSegmentCount => _probe.TotalSegmentCount;
    public bool StopTrackingWhenLost => _probe.StopTrackingWhenLost;
    private double SegmentLength => _probe.SegmentLength;

    private static void CopyRelevantPoints(ExtremeLineProbe probe, Point3D?[] referencePoints)
    {
        if (probe.ReferencePointCount != referencePoints.Length)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < referencePoints.Length; i++)
        {
            // Either flag disables the mask, so every point is kept.
            bool compute = probe.ComputeAllPoints || probe.ShowStrainDistribution;
            // With both flags false and a mask of [true, false, true], the result is [p0, null,
            // p2].
            referencePoints[i] = compute || probe.ReferencePointsMask[i] ? probe.ReferencePoints[i] : null;
        }
    }

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < referencePoints.Count; i++)
        {
            referencePoints[i] = _referencePoints[i];
        }

        return referencePoints.Count;
    }

    internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        for (int i = 0; i < _referencePoints.Length; i++)
        {
            _referencePoints[i] = referencePoints[i];
        }

        // The flag is never reset, so L0 stays unavailable for the life of this object.
        _referenceUpdated = true;

        return _referencePoints.Length;
    }

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration,
        IValueConverter valueConverter,
        ISpecimenAiDetectionService aiDetectionService,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        // The null-conditional check treats missing detection options as disabled.
        if (_probe.ProbeDetectionOptions?.DetectAtStart != true)
        {
            return false;
        }

        Line3D? movedGuidingLine = aiDetectionService.MoveLineToSpecimenCenter(calibration, _probe.DirectionLine);
        if (movedGuidingLine == null)
        {
            return false;
        }

        // The probe builds a full set of points from the moved line, the current point count and
        // the segment length, and they replace every entry.
        var referencePoints = _probe.GetReferencePoints(movedGuidingLine.Value, ReferencePointCount, SegmentLength);
        for (int i = 0; i < _referencePoints.Length; i++)
        {
            _referencePoints[i] = referencePoints[i];
        }

        return true;
    }

    Line3D?[] ISegmentedLineProbe.CreateReferenceSegments()
    {
        Point3D?[] points = CreateReferencePoints();
        var lines = new Line3D?[points.Length - 1];

        for (var i = 0; i < lines.Length; i++)
        {
            Point3D? pointA = points[i];
            Point3D? pointB = points[i + 1];

            // A segment with a missing endpoint stays null in the result.
            if (pointA != null && pointB != null)
            {
                lines[i] = new Line3D(pointA.Value, pointB.Value);
            }
        }

        return lines;
    }

    /// <summary>
    /// The points are copied into a new array, so the segments built from them do not change with
    /// later updates.
    /// </summary>
    private Point3D?[] CreateReferencePoints()
    {
        Point3D?[] points = new Point3D?[this.GetReferencePointCount()];
        int pointCount = CopyReferencePointsTo(points);

        // Throws if the copy filled a different number of slots than expected.
        if (pointCount != this.GetReferencePointCount())
        {
            throw new ArgumentOutOfRangeException("count", $"Expected {this.GetReferencePointCount()}, got {pointCount}.");
        }

        return points;
    }

    public ITensileTracker? TryCreateTensileTracker(IValueConverter valueConverter)
    {
        if (valueConverter is null)
        {
            throw new ArgumentNullException(nameof(valueConverter));
        }

        // The tracker is sized by the current point count and told whether the probe is 3D; it may
        // return null.
        return _probe.TensileTrackerOptions.TryCreateTensileTracker(this.GetReferencePointCount(), valueConverter, Is3D);
    }
}
