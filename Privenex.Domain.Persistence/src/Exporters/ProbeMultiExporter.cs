/*
 * Wraps several probe exporters behind one IProbeExporter, sending each header and probe call to
 * all of them in sequence order and disposing them together; FileProbeExporterFactory uses it to
 * write one probe as both TSV and VTK.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Utilities;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;

namespace Privenex.Domain.Persistence.Exporters
{
    /// <summary>
    /// Export a probe to multiple data source.
    /// </summary>
    public sealed class ProbeMultiExporter : IProbeExporter
    {
        private readonly DisposableList<IProbeExporter> _probeExporters;

        /// <summary>
        /// Inits the ProbeMultiExporter.
        /// </summary>
        public ProbeMultiExporter(IEnumerable<IProbeExporter> probeExporters)
        {
            // The given sequence is held as a DisposableList; for the yield-based sequences from
            // FileProbeExporterFactory, this is where the exporters are created.
            _probeExporters = probeExporters.ToDisposableList();
        }

        #region Implementation of IProbeExporter
        /// <summary>
        /// <see cref="IProbeExporter.ExportHeader"/>
        /// </summary>
        public void ExportHeader()
        {
            // Exporters run in list order; an exception from one stops the call before the
            // remaining exporters run.
            foreach (var exporter in _probeExporters)
            {
                exporter.ExportHeader();
            }
        }

        /// <summary>
        /// <see cref="IProbeExporter.ExportProbe"/>
        /// </summary>
        public void ExportProbe(IComputedProbe trackedProbe)
        {
            foreach (var exporter in _probeExporters)
            {
                exporter.ExportProbe(trackedProbe);
            }
        }
        #endregion

        #region Implementation of IDisposable
        /// <see cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // Disposing the list is the only cleanup, so it also ends the wrapped exporters'
            // lifetime.
            _probeExporters.Dispose();
        }
        #endregion
    }
}
