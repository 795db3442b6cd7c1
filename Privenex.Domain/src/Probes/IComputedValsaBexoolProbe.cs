/*
 * Exposes reference points, tracked points, points and direction vectors without rotation, and
 * display points, all as lists with nullable entries.
 */
using System.Collections.Generic;

using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes;

public interface IComputedValsaBexoolProbe : IComputedProbe, IScriptProbe
{
    // Reference points.
    IReadOnlyList<Point3D?> ReferencePoints { get; }

    // Tracked points.
    IReadOnlyList<Point3D?> TrackedPoints { get; }

    // Deformed points no rotation.
    IReadOnlyList<Point3D?> DeformedPointsNoRotation { get; }

    /// <summary>
    /// Holds vectors rather than points, with nullable entries like the point lists.
    /// </summary>
    IReadOnlyList<Vector3D?> DirectionVectorsNoRotation { get; }

    IReadOnlyList<Point3D?> GetDisplayPoints();
}
