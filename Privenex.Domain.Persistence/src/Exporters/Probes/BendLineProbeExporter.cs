/*
 * Writes CSV-style columns for a bend-line probe: the header names the start point, the end point,
 * each inner point and one strain column per segment. Each value row fills the same columns from a
 * computed probe. Both methods are overrides that the base class drives, and the row layout must
 * stay in step with the header, so a column added to one needs the same column, in the same place,
 * in the other. Z columns appear only for 3D probes.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;


namespace Privenex.Domain.Persistence.Exporters.Probes
{
    class BendLineProbeExporter : FileProbeExporter<BendLineProbe, IComputedBendLineProbe>
    {
        public BendLineProbeExporter(BendLineProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            ExportBendPointHeader(Writer, "StartPt", LengthUnitName, Is3dProbe);
            ExportBendPointHeader(Writer, "EndPt", LengthUnitName, Is3dProbe);
            for (int i = 0; i < ReferenceProbe.ReferenceInnerPoints.Count; i++)
            {
                ExportBendPointHeader(Writer, "InnerPt" + i, LengthUnitName, Is3dProbe);
            }
            // Segments join consecutive points, so there is one more segment than inner points:
            // two inner points give Segment0 to Segment2.
            for (int i = 0; i < ReferenceProbe.ReferenceInnerPoints.Count + 1; i++)
            {
                Writer.WriteField(string.Format("Segment{0}.Strain [%]", i));
            }
        }

        protected override void ExportProbeSpecificValues(IComputedBendLineProbe trackedProbe)
        {
            // A missing tracked line still writes its X/Y(/Z) fields as null, which keeps the row
            // the same width as the header.
            ExportBendPointValues(Writer, trackedProbe.TrackedLine?.Pt0, Is3dProbe);
            ExportBendPointValues(Writer, trackedProbe.TrackedLine?.Pt1, Is3dProbe);
            foreach (Point3D? innerPoint in trackedProbe.TrackedInnerPoints)
            {
                ExportBendPointValues(Writer, innerPoint, Is3dProbe);
            }
            foreach (double? segmentStrain in trackedProbe.SegmentStrainValues)
            {
                Writer.WriteField(segmentStrain);
            }
        }

        private static void ExportBendPointHeader(IFileWriter writer, string pointId, string lengthUnitName, bool is3dProbe)
        {
            writer.WriteField(pointId + ".X [" + lengthUnitName + "]");
            writer.WriteField(pointId + ".Y [" + lengthUnitName + "]");
            if (is3dProbe)
                writer.WriteField(pointId + ".Z [" + lengthUnitName + "]");
        }

        private static void ExportBendPointValues(IFileWriter writer, Point3D? point, bool is3dProbe)
        {
            writer.WriteField(point?.X);
            writer.WriteField(point?.Y);
            if (is3dProbe)
                writer.WriteField(point?.Z);
        }
    }
}
