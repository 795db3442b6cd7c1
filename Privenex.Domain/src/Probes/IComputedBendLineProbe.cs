/*
 * A line probe that is also segmented, exposing reference, tracked and display inner points,
 * per-segment strain values, all tracked points as one array and a value range for a map scale
 * type.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes;

public interface IComputedBendLineProbe : IComputedLineProbe, IScriptProbe, IComputedSegmentedProbe
{
    IReadOnlyList<Point3D?> ReferenceInnerPoints { get; }

    IReadOnlyList<Point3D?> TrackedInnerPoints { get; }

    /// <summary>
    /// Entries are nullable, so a segment can lack a strain value.
    /// </summary>
    IReadOnlyList<double?> SegmentStrainValues { get; }

    Point3D?[] GetAllTrackedPoints();

    IReadOnlyList<Point3D?> GetDisplayInnerPoints();

    Range2D GetSegmentValueRange(MapScaleRangeType scaleType);
}
