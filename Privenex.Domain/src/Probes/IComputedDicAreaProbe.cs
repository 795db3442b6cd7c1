using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.AreaSpecifics;
using Privenex.Domain.Scripts.Probes;
using Privenex.Domain.Vectors;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes;

/// <summary>
/// Entries in the point, value and vector lists are nullable per point, so a lost point keeps its
/// index and the lists stay aligned.
/// </summary>
public interface IComputedDicAreaProbe : IComputedProbe, IScriptProbe
{
    IReadOnlyList<Point3D?> ReferencePoints { get; }

    IReadOnlyList<Point3D?> TrackedPoints { get; }

    /// <summary>
    /// The value type currently shown on the map; GetMapValues can still ask for any other type.
    /// </summary>
    MapValueType MapValueType { get; }

    // Gets the local strain range in the current frame.
    Range2D? GetLocalRange();

    // Gets the global strain range valid from tracking start frame to now.
    Range2D? GetGlobalRange();

    // Gets the unified strain range provided by DIC analysis before tracking (user-defined range or inferred from all the frames of the video before tracking).
    Range2D? GetUnifiedRange();

    IReadOnlyList<Point3D?> GetDisplayPoints();

    IEnumerable<double?> GetMapValues(MapValueType type);

    IEnumerable<Vector3D?> GetMapVectors(MapVectorType type);

    IEnumerable<Vector3D?> GetDisplayVectors(DisplayedVectorType type);

    IEnumerable<SimpleTensor2D?> GetMapTensors(MapTensorType type);
}
