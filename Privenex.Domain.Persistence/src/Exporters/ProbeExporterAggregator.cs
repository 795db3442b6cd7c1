/*
 * Owns one probe exporter per probe and forwards header and per-frame export calls to them. The
 * constructor asks the factory for an exporter for each probe, in the probes' order, and disposes
 * the partly built list if any creation fails. ExportProbes pairs tracked probes with exporters by
 * position and insists that both counts match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Resources;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Utilities;
using MoreLinq;

namespace Privenex.Domain.Persistence.Exporters
{
    internal class ProbeExporterAggregator : IProbeExporterAggregator
    {
        private readonly DisposableList<IProbeExporter> _probeExporters;

        public ProbeExporterAggregator(IProbeExporterFactory factory, IEnumerable<Probe> probes, ITextureCoordinateMapper mapper,
            string exportDirectory, DicAreaExportType dicAreaExportType, bool flushEveryLine)
        {
            if (probes == null) throw new ArgumentNullException(nameof(probes));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (exportDirectory == null) throw new ArgumentNullException(nameof(exportDirectory));

            _probeExporters = new DisposableList<IProbeExporter>();
            try
            {
                // AddRange drives the lazy Select, so the factory is called for each probe here
                // and the exporters keep the order of the probes sequence.
                _probeExporters.AddRange(probes.Select(probe => factory.CreateExporter(probe, mapper, exportDirectory, dicAreaExportType, flushEveryLine)));
            }
            catch (Exception)
            {
                // On any failure the list holding the exporters created so far is disposed and the
                // exception is rethrown, so a half-built aggregator is never returned.
                _probeExporters.Dispose();
                throw;
            }
        }

        #region Implementation of IProbeExporterAggregator
        /// <see cref="IProbeExporterAggregator.ExportHeader"/>
        public void ExportHeader()
        {
            _probeExporters.ForEach(pe => pe.ExportHeader());
        }

        /// <see cref="IProbeExporterAggregator.ExportProbes"/>
        public void ExportProbes(IReadOnlyList<IComputedProbe> trackedProbes)
        {
            if (trackedProbes == null) throw new ArgumentNullException(nameof(trackedProbes));
            // Tracked probes must arrive in the same order and number as the probes given to the
            // constructor, since the exporter at index i receives trackedProbes[i].
            if (trackedProbes.Count != _probeExporters.Count) throw new ArgumentOutOfRangeException(nameof(trackedProbes),
                string.Format(Strings.NumberOfProbes0MustMatchTheNumberOfExporters1, trackedProbes.Count, _probeExporters.Count));
            for (var i = 0; i < trackedProbes.Count; i++)
            {
                _probeExporters[i].ExportProbe(trackedProbes[i]);
            }
        }
        #endregion

        #region Implementation of IDisposable
        /// <see cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            _probeExporters.Dispose();
        }
        #endregion
    }
}
