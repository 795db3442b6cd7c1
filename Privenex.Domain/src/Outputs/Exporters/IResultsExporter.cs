/*
 * Saves method info, copies files into its export directory and writes per-frame data; Write takes
 * the probes before the values, the reverse order of IMeasurementDataExporter.Write.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IResultsExporter : IExporter
{
    void SaveMethodInfo();

    void CopyFileToExportDirectory(string filePath, string fileName = null);

    void Write(
        long frameId,
        double timeStampSec,
        IReadOnlyList<IComputedProbe> trackedProbes,
        IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues);
}
