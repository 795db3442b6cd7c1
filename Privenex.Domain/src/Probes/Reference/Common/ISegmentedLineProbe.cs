/*
 * Gives a segment count and builds the reference segments as an array of nullable lines.
 */
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes.Reference.Common;

public interface ISegmentedLineProbe
{
    int SegmentCount { get; }

    Line3D?[] CreateReferenceSegments();
}
