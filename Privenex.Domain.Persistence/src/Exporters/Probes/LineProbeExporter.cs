/*
 * Exports a line probe as the two end points of one tracked line. It also provides static line
 * helpers that take an index and an optional prefix, so other exporters can write several lines.
 * Column names follow "{prefix}Pt{i}A.X [unit]" for the first point and B for the second. Values
 * take Pt0 for A and Pt1 for B.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    class LineProbeExporter : FileProbeExporter<LineProbe, IComputedLineProbe>
    {
        public LineProbeExporter(LineProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            // A single line uses index 0 with no prefix, giving columns such as Pt0A.X [mm]
            // through Pt0B.Y [mm] for a 2D probe.
            ExportLineHeader(0, Writer, LengthUnitName, Is3dProbe);
        }

        internal static void ExportLineHeader(int i, IFileWriter writer, string lengthUnitName,
            bool is3dProbe, string prefix = null)
        {
            // string.Format renders a null prefix as an empty string, so the default prefix simply
            // drops out of the name.
            writer.WriteField(string.Format("{0}Pt{1}A.X [{2}]", prefix, i, lengthUnitName));
            writer.WriteField(string.Format("{0}Pt{1}A.Y [{2}]", prefix, i, lengthUnitName));
            if (is3dProbe)
                writer.WriteField(string.Format("{0}Pt{1}A.Z [{2}]", prefix, i, lengthUnitName));

            writer.WriteField(string.Format("{0}Pt{1}B.X [{2}]", prefix, i, lengthUnitName));
            writer.WriteField(string.Format("{0}Pt{1}B.Y [{2}]", prefix, i, lengthUnitName));
            if (is3dProbe)
                writer.WriteField(string.Format("{0}Pt{1}B.Z [{2}]", prefix, i, lengthUnitName));
        }

        internal static void ExportLinesHeader(int lineCount, IFileWriter writer, string lengthUnitName,
            bool is3dProbe, string prefix = null)
        {
            for (int i = 0; i < lineCount; i++)
            {
                ExportLineHeader(i, writer, lengthUnitName, is3dProbe, prefix);
            }
        }

        protected override void ExportProbeSpecificValues(IComputedLineProbe trackedProbe)
        {
            ExportLineValues(trackedProbe.TrackedLine, Writer, Is3dProbe);
        }

        /// <summary>
        /// If the line is null, every field writes null, so the row keeps the header's width of
        /// four or six fields.
        /// </summary>
        internal static void ExportLineValues(Line3D? line, IFileWriter writer, bool is3dProbe)
        {
            writer.WriteField(line?.Pt0.X);
            writer.WriteField(line?.Pt0.Y);
            if (is3dProbe)
                writer.WriteField(line?.Pt0.Z);

            writer.WriteField(line?.Pt1.X);
            writer.WriteField(line?.Pt1.Y);
            if (is3dProbe)
                writer.WriteField(line?.Pt1.Z);
        }

        internal static void ExportLinesValues(IEnumerable<Line3D?> lines, IFileWriter writer, bool is3dProbe)
        {
            // Lines must arrive in the same order and count as the lineCount columns from
            // ExportLinesHeader.
            foreach (var line in lines)
            {
                ExportLineValues(line, writer, is3dProbe);
            }
        }
    }
}
