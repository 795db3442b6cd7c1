/*
 * Exports a ValsaBexool probe as deformed points, per-point direction vectors and a gamma angle.
 * It always writes Z columns, because the shared helpers receive true instead of Is3dProbe. The
 * gamma angle is read from the reference probe during the header step, stored in a field, and then
 * repeated in every value row.
 */
using Privenex.Domain.Persistence.Exporters.Probes.Common;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using System;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class ValsaBexoolProbeExporter : FileProbeExporter<ValsaBexoolProbe, IComputedValsaBexoolProbe>
    {
        /// <summary>
        /// Set only in ExportProbeSpecificHeader, so a value row written before the header would
        /// hold 0.
        /// </summary>
        private double _gammaAngleDeg;

        public ValsaBexoolProbeExporter(ValsaBexoolProbe referenceProbe, Func<IFileWriter> textWriterFactory)
            : base(referenceProbe, textWriterFactory)
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            PointProbeExporter.ExportPointsHeader(ReferenceProbe.ReferencePointCount, Writer, LengthUnitName, true);
            DicAreaProbeExporter.ExportVectorsHeader(
                ReferenceProbe.ReferencePointCount, "Dir", Writer, LengthUnitName, true);
            Writer.WriteField("Gamma [°]");
            _gammaAngleDeg = ReferenceProbe.GammaAngleDeg;
        }

        protected override void ExportProbeSpecificValues(IComputedValsaBexoolProbe trackedProbe)
        {
            PointProbeExporter.ExportPointsValues(trackedProbe.DeformedPointsNoRotation, Writer, true);
            DicAreaProbeExporter.ExportVectorsValues(trackedProbe.DirectionVectorsNoRotation, Writer, true);
            Writer.WriteField(_gammaAngleDeg);
        }
    }
}
