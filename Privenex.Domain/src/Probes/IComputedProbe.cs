/*
 * Common contract of computed probes: the probe type, frame time, raw positions and values. Values
 * can be read one at a time by type, or copied into a caller-owned dictionary keyed by
 * ProbeValueId so that several probes can fill one map.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes;

public interface IComputedProbe : IScriptProbe
{
    ProbeType Type { get; }

    double? TimeStampSeconds { get; }

    IEnumerable<Point3D?> EnumerateRawPositions();

    ComputedValue GetCurrentValue(ComputedValueType valueType, bool ignoreAveragingIfAny);

    void CopyComputedValues(IDictionary<ProbeValueId, ComputedValue> computedValues);
}
