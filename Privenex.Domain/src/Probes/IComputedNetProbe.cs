/*
 * Net probe with reference and tracked points, per-segment strain values and a value range;
 * GetEdgeValues pairs a nullable left and right value for each entry.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes;

public interface IComputedNetProbe : IComputedProbe, IScriptProbe
{
    IReadOnlyList<Point3D?> ReferencePoints { get; }

    IReadOnlyList<Point3D?> TrackedPoints { get; }

    IReadOnlyList<double?> SegmentStrainValues { get; }

    IReadOnlyList<Point3D?> GetDisplayPoints();

    Range2D GetValueRange(MapScaleRangeType scaleType);

    IReadOnlyList<(double? Left, double? Right)> GetEdgeValues();
}
