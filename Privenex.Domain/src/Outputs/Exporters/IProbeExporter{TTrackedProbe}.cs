/*
 * Adds a typed ExportProbe overload; the in modifier makes it contravariant, and implementers must
 * still supply the inherited IComputedProbe overload.
 */
using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IProbeExporter<in TTrackedProbe> : IProbeExporter
    where TTrackedProbe : IComputedProbe
{
    void ExportProbe(TTrackedProbe trackedProbe);
}
