/*
 * Keeps a working copy of a net probe's nodes and its edges, which are stored as pairs of node
 * indices. Nodes are copied in and out one for one by index, and AdjustReference never changes
 * them. CreateReferenceEdges builds line segments from the current nodes, so it reflects any
 * update made before the call.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Tracking.TensileTracker;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using System.Linq;
using GalriNor.Common.Deformations;
using MoreLinq;

namespace Privenex.Domain.Probes.ComputedReference;

public class ComputedNetProbe : ComputedReferenceProbe
{
    public IReadOnlyList<Point3D?> ReferencePoints => _referencePoints;
    public IReadOnlyList<(int Start, int End)> EdgeNodeIndices => _edgeNodeIndices;

    private readonly Point3D?[] _referencePoints;
    /// <summary>
    /// Each pair indexes into _referencePoints, with the start node first and the end node second.
    /// </summary>
    private readonly (int, int)[] _edgeNodeIndices;

    private readonly NetProbe _probe;

    public ComputedNetProbe(NetProbe referenceProbe) : base(referenceProbe)
    {
        _probe = referenceProbe;
        // Nullable copy, so individual nodes can be cleared through UpdateReferencePointsFrom.
        _referencePoints = referenceProbe.Nodes.Cast<Point3D?>().ToArray();
        _edgeNodeIndices = referenceProbe.EdgeNodeIndices.ToArray();
    }

    public bool StrainValuesSupported => _probe.StrainValuesSupported;

    public ColoredSegmentValueType ColoredEdgeValueType => _probe.ColoredEdgeValueType;

    internal override bool AdjustReference(IDisplayCoordinatesMapper calibration,
        IValueConverter valueConverter,
        ISpecimenAiDetectionService aiDetectionService,
        IReadOnlyList<CameraImageB> referenceCameraImages,
        IReadOnlyList<CameraModel> cameraModels,
        IReadOnlyList<Rectangle2I> cameraRoIs)
    {
        // Nets have no automatic detection, so the reference is never adjusted.
        return false;
    }

    internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
    {
        if (this.GetReferencePointCount() != referencePoints.Count)
        {
            throw new ArgumentException("Number of reference points and provided array length must be the same.");
        }

        // The loop runs over the caller's list, whose length the check above has matched to the
        // node count.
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

        return _referencePoints.Length;
    }

    /// <summary>
    /// Returns one entry per edge, in edge order; for example, edge (0, 3) is null when node 3 is
    /// null.
    /// </summary>
    internal Line3D?[] CreateReferenceEdges()
    {
        var edges = new Line3D?[_edgeNodeIndices.Length];

        for (int i = 0; i < _edgeNodeIndices.Length; i++)
        {
            (int startNodeIndex, int endNodeIndex) = _edgeNodeIndices[i];
            Point3D? start = _referencePoints[startNodeIndex];
            Point3D? end = _referencePoints[endNodeIndex];

            if (start != null && end != null)
            {
                edges[i] = new Line3D(start.Value, end.Value);
            }
        }

        return edges;
    }
}
