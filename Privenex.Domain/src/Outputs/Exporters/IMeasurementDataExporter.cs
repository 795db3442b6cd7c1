/*
 * Writer called per frame with the frame id, its time in seconds, the computed values keyed by
 * ProbeValueId and that frame's tracked probes.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IMeasurementDataExporter : IExporter
{
    void Write(
        long frameId,
        double timeStampSec,
        IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues,
        IReadOnlyList<IComputedProbe> trackedProbes);
}
