/*
 * Exports an extreme-line probe as two status columns, MaxL0LineIndex and TrackingStopped,
 * followed by one X/Y(/Z) group per reference point through PointProbeExporter's shared helpers.
 * Header and values write in the same order, and the computed probe must yield ReferencePointCount
 * tracked points for the columns to line up.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using System;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    class ExtremeLineProbeExporter : FileProbeExporter<ExtremeLineProbe, IComputedExtremeLineProbe>
    {
        public ExtremeLineProbeExporter(ExtremeLineProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            Writer.WriteField("MaxL0LineIndex");
            Writer.WriteField("TrackingStopped");
            PointProbeExporter.ExportPointsHeader(ReferenceProbe.ReferencePointCount, Writer, LengthUnitName, Is3dProbe);
        }

        protected override void ExportProbeSpecificValues(IComputedExtremeLineProbe trackedProbe)
        {
            // Writes the same two fields, in the same order as the header, before the point
            // groups.
            Writer.WriteField(trackedProbe.MaxL0LineIndex);
            Writer.WriteField(trackedProbe.TrackingStopped);
            PointProbeExporter.ExportPointsValues(trackedProbe.TrackedPoints, Writer, Is3dProbe);
        }
    }
}
