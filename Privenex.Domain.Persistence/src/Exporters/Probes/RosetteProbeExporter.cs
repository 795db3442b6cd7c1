/*
 * Exports a rosette probe as one X/Y(/Z) group per node, named Node0, Node1 and so on. The header
 * counts nodes from the reference probe's ReferencePointCount, while values walk the computed
 * probe's TrackedPoints, so both must have the same length for the columns to line up.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry;
using System;


namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class RosetteProbeExporter : FileProbeExporter<RosetteProbe, IComputedRosetteProbe>
    {
        public RosetteProbeExporter(RosetteProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            for (int i = 0; i < ReferenceProbe.ReferencePointCount; i++)
                ExportNodeHeader(Writer, "Node" + i, LengthUnitName, Is3dProbe);
        }

        protected override void ExportProbeSpecificValues(IComputedRosetteProbe trackedProbe)
        {
            foreach (var trackedNode in trackedProbe.TrackedPoints)
                ExportNodeValues(Writer, trackedNode, Is3dProbe);
        }

        private static void ExportNodeHeader(IFileWriter writer, string nodeId, string lengthUnitName, bool is3dProbe)
        {
            // Column names take the form Node3.X [mm], and Z is added only for 3D probes.
            writer.WriteField(nodeId + ".X [" + lengthUnitName + "]");
            writer.WriteField(nodeId + ".Y [" + lengthUnitName + "]");
            if (is3dProbe)
                writer.WriteField(nodeId + ".Z [" + lengthUnitName + "]");
        }

        private static void ExportNodeValues(IFileWriter writer, Point3D? node, bool is3dProbe)
        {
            // A null node writes null fields rather than being skipped, keeping every later node
            // under its own header.
            writer.WriteField(node?.X);
            writer.WriteField(node?.Y);
            if (is3dProbe)
                writer.WriteField(node?.Z);
        }
    }
}
