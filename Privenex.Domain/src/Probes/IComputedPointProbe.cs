/*
 * Single-point probe with spectrum output, exposing nullable reference, tracked and display
 * points.
 */
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes;

public interface IComputedPointProbe : IComputedSpectrumProbe, IScriptProbe
{
    Point3D? ReferencePoint { get; }

    Point3D? TrackedPoint { get; }

    Point3D? GetDisplayPoint();
}
