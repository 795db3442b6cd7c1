using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;

namespace Privenex.Domain.Computation;

/// <summary>
/// Computes and keeps track of the relative changes in length to a reference triangle edge for an area. 
/// </summary>
public class AreaEdgeComputer
{
    private readonly IReadOnlyCollection<PlaneIndexedNonDirectedEdge> _edges;
    private readonly IReadOnlyList<double?> _referenceEdgeLengths;

    private readonly double?[] _maxDeltaLengths;

    public AreaEdgeComputer(
        IReadOnlyList<PlaneIndexedTriangle> planeIndexedTriangles, 
        IReadOnlyList<Point3D?> referencePoints)
    {
        // The edge order fixed here is the order _referenceEdgeLengths is indexed by in
        // ComputeAndStore.
        _edges = PlaneIndexedTriangle.GetIndexedEdges(planeIndexedTriangles);

        var i = 0;
        var lengths = new double?[_edges.Count];
        foreach (var edge in _edges)
        {
            // A reference length is null when either endpoint had no reference position; such
            // edges never produce a delta.
            lengths[i++] = GetEdgeLength(referencePoints, edge);
        }

        _referenceEdgeLengths = lengths;
        // One slot per reference point, so tracked positions must keep the same point count and
        // indexing.
        _maxDeltaLengths = new double?[referencePoints.Count];
    }

    /// <summary>
    /// Gets the point count. The values from <see cref="MaxDeltaLengths"/> correspond to the same indexed values.
    /// </summary>
    public int PointCount => _maxDeltaLengths.Length;

    /// <summary>
    /// Gets the max delta lengths computed in the last <see cref="ComputeAndStore"/> method call. Values can be null if for 
    /// a specific tracked point no length change was computed. The values correspond to an indexed point.
    /// </summary>
    /// <remarks>
    /// The indexed point can be retrieved by referencing the point by using the index.
    /// </remarks>
    public IReadOnlyList<double?> MaxDeltaLengths => _maxDeltaLengths;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double? GetEdgeLength(IReadOnlyList<Point3D?> pts, in PlaneIndexedNonDirectedEdge edge)
    {
        var p0 = pts[edge.I0];
        var p1 = pts[edge.I1];

        if (p0.HasValue && p1.HasValue)
        {
            return p0.Value.DistanceTo(p1.Value);
        }

        return null;
    }

    public void ComputeAndStore(IReadOnlyList<Point3D?> trackedPositions)
    {
        if (trackedPositions.Count != PointCount)
        {
            throw new ArgumentOutOfRangeException(nameof(trackedPositions.Count));
        }

        // Clearing resets every slot to null, so a point with no computable edge this call reports
        // null rather than an old value.
        Array.Clear(_maxDeltaLengths, 0, _maxDeltaLengths.Length);

        int j = 0;
        foreach (var edge in _edges)
        {
            var trackedLength = GetEdgeLength(trackedPositions, edge);
            var referenceLength = _referenceEdgeLengths[j];

            // Lifted subtraction gives null if either length is null; e.g. tracked 10.5 and
            // reference 10.0 give 0.5.
            var deltaLength = trackedLength - referenceLength;
            if (deltaLength.HasValue)
            {
                // Each edge's delta is credited to both endpoints, so a point holds the largest
                // signed change among its edges, which may be negative.
                ReplaceIfLarger(_maxDeltaLengths, edge.I0, deltaLength.Value);
                ReplaceIfLarger(_maxDeltaLengths, edge.I1, deltaLength.Value);
            }

            j++;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ReplaceIfLarger(double?[] arr, int i, double item)
    {
        var curr = arr[i];
        if (!curr.HasValue || curr.Value < item)
            arr[i] = item;
    }
}
