/*
 * Same header-and-probes shape as IProbeExporter, but ExportProbes takes the whole list of tracked
 * probes in one call.
 */
using System;
using System.Collections.Generic;

using Privenex.Domain.Probes;

namespace Privenex.Domain.Outputs.Exporters;

public interface IProbeExporterAggregator : IDisposable
{
    void ExportHeader();

    void ExportProbes(IReadOnlyList<IComputedProbe> trackedProbes);
}
