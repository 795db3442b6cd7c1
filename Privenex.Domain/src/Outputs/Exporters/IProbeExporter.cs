/*
 * Disposable per-probe exporter, with a header call and one ExportProbe call per tracked probe.
 */
using System;

using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IProbeExporter : IDisposable
{
    void ExportHeader();

    void ExportProbe(IComputedProbe trackedProbe);
}
