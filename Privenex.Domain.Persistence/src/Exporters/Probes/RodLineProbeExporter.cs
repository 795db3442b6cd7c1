/*
 * Exports a rod-line probe as the MaxL0LineIndex and IsLinearStage fields, followed by one
 * coordinate group per reference point, reusing PointProbeExporter's helpers. The value row writes
 * the same fields in the same order, so the computed probe must return ReferencePointCount tracked
 * points to match the header.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using System;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    class RodLineProbeExporter : FileProbeExporter<RodLineProbe, IComputedRodLineProbe>
    {
        public RodLineProbeExporter(RodLineProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            Writer.WriteField("MaxL0LineIndex");
            Writer.WriteField("IsLinearStage");
            PointProbeExporter.ExportPointsHeader(ReferenceProbe.ReferencePointCount, Writer, LengthUnitName, Is3dProbe);
        }

        protected override void ExportProbeSpecificValues(IComputedRodLineProbe trackedProbe)
        {
            // Status fields come before the points, as in the header.
            Writer.WriteField(trackedProbe.MaxL0LineIndex);
            Writer.WriteField(trackedProbe.IsLinearStage);
            PointProbeExporter.ExportPointsValues(trackedProbe.TrackedPoints, Writer, Is3dProbe);
        }
    }
}
