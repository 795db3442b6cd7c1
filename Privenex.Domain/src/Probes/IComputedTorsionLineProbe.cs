/*
 * Line probe with reference, tracked and display inner points, and getters for radial twists and
 * distances to a fixture at the start, inner and end points.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes;

public interface IComputedTorsionLineProbe : IComputedLineProbe, IScriptProbe
{
    IReadOnlyList<Point3D?> ReferenceInnerPoints { get; }

    IReadOnlyList<Point3D?> TrackedInnerPoints { get; }

    IReadOnlyList<Point3D?> GetDisplayInnerPoints();

    #region Start/inner/end point radial twists and distances to fixture.

    ComputedValue GetStartPointTwistComputedValue();

    /// <summary>
    /// Returns one ComputedValue per inner point, as an array, in contrast to the single values for
    /// the start and end points.
    /// </summary>
    ComputedValue[] GetInnerPointTwistsComputedValues();

    ComputedValue GetStartPointDistanceToFixtureComputedValue();

    /// <summary>
    /// The end point has a fixture distance getter but, unlike the start point, no twist getter.
    /// </summary>
    ComputedValue GetEndPointDistanceToFixtureComputedValue();

    ComputedValue[] GetInnerPointDistancesToFixtureComputedValues();

    #endregion

}
