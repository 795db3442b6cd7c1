/*
 * Base of line-type probes, with a nullable reference line, tracked line and display line; the
 * bend, torsion and trans line probe interfaces build on it.
 */
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

public interface IComputedLineProbe : IComputedProbe, IScriptProbe
{
    // Reference line.
    Line3D? ReferenceLine { get; }

    // Tracked line.
    Line3D? TrackedLine { get; }

    Line3D? GetDisplayLine();
}
