using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

/// <summary>
/// Segmented probe carrying reference and tracked points, two lists of tracked L0 lines, an index
/// into them, a tracking-stopped flag, display points and a value range per scale type.
/// </summary>
public interface IComputedExtremeLineProbe : IComputedSegmentedProbe, IScriptProbe
{
    // Reference points.
    IReadOnlyList<Point3D?> ReferencePoints { get; }

    // Tracked points.
    IReadOnlyList<Point3D?> TrackedPoints { get; }

    IReadOnlyList<Line3D?> TrackedL0Lines { get; }

    IReadOnlyList<Line3D?> TrackedL0Lines2X { get; }

    /// <summary>
    /// Nullable, so callers must handle the case where no index is available.
    /// </summary>
    int? MaxL0LineIndex { get; }

    bool TrackingStopped { get; }

    IReadOnlyList<Point3D?> GetDisplayPoints();

    Range2D GetValueRange(MapScaleRangeType scaleType);
}
