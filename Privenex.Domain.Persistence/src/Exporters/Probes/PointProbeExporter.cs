/*
 * Exports a single point probe as one X/Y(/Z) group. It also exposes static helpers that write
 * numbered point groups for other probe exporters, including the DIC area, extreme-line, rod-line
 * and ValsaBexool exporters. Column names take the form X0 [mm], Y0 [mm], Z0 [mm], with Z only for
 * 3D probes.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    class PointProbeExporter : FileProbeExporter<PointProbe, IComputedPointProbe>
    {
        /// <summary>
        /// Chosen at construction, this decides whether each value row uses GetDisplayPoint or
        /// TrackedPoint.
        /// </summary>
        readonly bool _useDisplayPoint;

        public PointProbeExporter(PointProbe referenceProbe, Func<IFileWriter> textWriterFactory, bool useDisplayPoint)
            : base(referenceProbe, textWriterFactory)
        {
            _useDisplayPoint = useDisplayPoint;
        }

        protected override void ExportProbeSpecificHeader()
        {
            // One point at index 0, so the header is X0, Y0 and, in 3D, Z0.
            ExportPointHeader(0, Writer, LengthUnitName, Is3dProbe);
        }

        static void ExportPointHeader(int i, IFileWriter writer, string lengthUnitName, bool is3dProbe)
        {
            writer.WriteField(string.Format("X{0} [{1}]", i, lengthUnitName));
            writer.WriteField(string.Format("Y{0} [{1}]", i, lengthUnitName));
            if (is3dProbe)
                writer.WriteField(string.Format("Z{0} [{1}]", i, lengthUnitName));
        }

        internal static void ExportPointsHeader(int pointCount, IFileWriter writer, string lengthUnitName, bool is3dProbe)
        {
            for (int i = 0; i < pointCount; i++)
                ExportPointHeader(i, writer, lengthUnitName, is3dProbe);
        }

        protected override void ExportProbeSpecificValues(IComputedPointProbe trackedProbe)
        {
            ExportPointValues(_useDisplayPoint ? trackedProbe.GetDisplayPoint() : trackedProbe.TrackedPoint, Writer, Is3dProbe);
        }

        static void ExportPointValues(Point3D? point, IFileWriter writer, bool is3dProbe)
        {
            // A null point still writes null fields, so the row width does not change.
            writer.WriteField(point?.X);
            writer.WriteField(point?.Y);
            if (is3dProbe)
                writer.WriteField(point?.Z);
        }

        /// <summary>
        /// Points are written in enumeration order; because the header has pointCount column
        /// groups, the sequence must hold that many points.
        /// </summary>
        internal static void ExportPointsValues(IEnumerable<Point3D?> points, IFileWriter writer, bool is3dProbe)
        {
            foreach (var point in points)
                ExportPointValues(point, writer, is3dProbe);
        }
    }
}
