/*
 * Exports method information, copied files and per-frame probe data with frame id and time stamp
 * in seconds; disposable.
 */
using System;
using System.Collections.Generic;

using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IBinaryDataExporter : IDisposable
{
    void SaveMethodInfo();

    void CopyFileToExportDirectory(string filePath, string fileName = null);

    void Write(long frameId, double timeStampSec, IReadOnlyList<IComputedProbe> trackedProbes);
}
