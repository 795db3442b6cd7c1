/*
 * Exports a net probe as one X/Y(/Z) group per node, followed by one strain column per edge.
 * Header columns come from the reference probe's Nodes and EdgeNodeIndices, while values come from
 * the computed probe's TrackedPoints and SegmentStrainValues. Those must match in count and order
 * for each value to land under its column.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry;
using System;


namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class NetProbeExporter : FileProbeExporter<NetProbe, IComputedNetProbe>
    {
        public NetProbeExporter(NetProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            for (int i = 0; i < ReferenceProbe.Nodes.Count; i++)
                ExportNodeHeader(Writer, "Node" + i, LengthUnitName, Is3dProbe);

            // Edges are named by their two node indices; for example, the pair (2, 5) gives the
            // column Edge2-5.Strain [%], and duplicate pairs would give duplicate column names.
            foreach (var pair in ReferenceProbe.EdgeNodeIndices)
            {
                int iNodeIndexA = pair.Item1;
                int iNodeIndexB = pair.Item2;
                Writer.WriteField(string.Format("Edge{0}-{1}.Strain [%]", iNodeIndexA, iNodeIndexB));
            }
        }

        protected override void ExportProbeSpecificValues(IComputedNetProbe trackedProbe)
        {
            // Nodes come first, then strains, matching the header order.
            foreach (var trackedNode in trackedProbe.TrackedPoints)
                ExportNodeValues(Writer, trackedNode, Is3dProbe);

            foreach (double? segmentStrain in trackedProbe.SegmentStrainValues)
                Writer.WriteField(segmentStrain);
        }

        private static void ExportNodeHeader(IFileWriter writer, string nodeId, string lengthUnitName, bool is3dProbe)
        {
            writer.WriteField(nodeId + ".X [" + lengthUnitName + "]");
            writer.WriteField(nodeId + ".Y [" + lengthUnitName + "]");
            if (is3dProbe)
                writer.WriteField(nodeId + ".Z [" + lengthUnitName + "]");
        }

        private static void ExportNodeValues(IFileWriter writer, Point3D? node, bool is3dProbe)
        {
            // A null node writes null fields, so the later edge columns stay aligned.
            writer.WriteField(node?.X);
            writer.WriteField(node?.Y);
            if (is3dProbe)
                writer.WriteField(node?.Z);
        }

    }
}
