/*
 * Crack probe state: a guiding line and a list of width lines, each in reference and tracked form,
 * plus display getters; every line here is nullable, so any of them may be absent.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

public interface IComputedCrackProbe : IComputedProbe, IScriptProbe
{
    Line3D? ReferenceGuidingLine { get; }

    Line3D? TrackedGuidingLine { get; }

    IReadOnlyList<Line3D?> ReferenceWidthLines { get; }

    IReadOnlyList<Line3D?> TrackedWidthLines { get; }

    Line3D? GetDisplayGuidingLine();

    IReadOnlyList<Line3D?> GetDisplayWidthLines();
}
