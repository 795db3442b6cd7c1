/*
 * Segmented probe that exposes tracked points but no reference point list, plus a linear-stage
 * flag, a nullable max L0 line index, display points and a value range per scale type.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

public interface IComputedRodLineProbe : IComputedSegmentedProbe, IScriptProbe
{
    // Tracked points.
    IReadOnlyList<Point3D?> TrackedPoints { get; }

    bool IsLinearStage { get; }

    int? MaxL0LineIndex { get; }

    IReadOnlyList<Point3D?> GetDisplayPoints();

    Range2D GetValueRange(MapScaleRangeType scaleType);
}
