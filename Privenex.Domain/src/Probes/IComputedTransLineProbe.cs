/*
 * Line probe with reference and tracked width lists, one nullable minimum width line and the width
 * lines to draw.
 */
using System.Collections.Generic;

using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

public interface IComputedTransLineProbe : IComputedLineProbe, IScriptProbe
{
    // Reference width lines.
    IReadOnlyList<Line3D?> ReferenceWidthLines { get; }

    // Tracked width lines.
    IReadOnlyList<Line3D?> TrackedWidthLines { get; }

    // Minimum width lines.
    Line3D? MinWidthLine { get; }


    IReadOnlyList<Line3D?> GetDisplayWidthLines();
}
