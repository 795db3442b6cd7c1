/*
 * Writes the reference probe's triangle mesh as a table of vertex index triples. The whole table
 * is produced in the header step: a row of column names, then one row per triangle, each closed
 * with WriteEndLine. The value step writes nothing.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using System;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class DicAreaProbeMeshExporter : FileProbeExporter<DicAreaProbe, IComputedDicAreaProbe>
    {
        public DicAreaProbeMeshExporter(DicAreaProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
            ExportTimeHeaderColumn = false;
            ExportSingleComputedValues = false;
        }

        protected override void ExportProbeSpecificHeader()
        {
            Writer.WriteField("IdxA");
            Writer.WriteField("IdxB");
            Writer.WriteField("IdxC");
            Writer.WriteEndLine();
            foreach (var triangle in ReferenceProbe.Mesh.Triangles)
            {
                Writer.WriteField(triangle.IdxA);
                Writer.WriteField(triangle.IdxB);
                Writer.WriteField(triangle.IdxC);
                Writer.WriteEndLine();
            }
        }

        /// <summary>
        /// Empty, because the mesh table is fully written by the header step.
        /// </summary>
        protected override void ExportProbeSpecificValues(IComputedDicAreaProbe trackedProbe)
        {
        }
    }
}
