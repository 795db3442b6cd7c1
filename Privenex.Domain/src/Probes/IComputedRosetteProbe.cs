/*
 * Rosette probe with nullable reference, tracked and display point lists; unlike its siblings, it
 * has no value range or segment values.
 */
using System.Collections.Generic;

using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes;

public interface IComputedRosetteProbe : IComputedProbe, IScriptProbe
{
    // Reference points.
    IReadOnlyList<Point3D?> ReferencePoints { get; }

    // Tracked points.
    IReadOnlyList<Point3D?> TrackedPoints { get; }

    IReadOnlyList<Point3D?> GetDisplayPoints();
}
