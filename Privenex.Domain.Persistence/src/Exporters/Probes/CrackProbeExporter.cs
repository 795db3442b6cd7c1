/*
 * Exports crack probes as delimited rows. After the base time column come the guiding line's
 * columns, prefixed L, then one group per width line, prefixed W. The value rows use the same
 * order.
 */
using System ;
using Privenex.Domain.Persistence.Exporters.Probes.Common ;
using Privenex.Domain.Persistence.Exporters.Writers ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.Reference ;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class CrackProbeExporter : FileProbeExporter<CrackProbe , IComputedCrackProbe>
    {
        public CrackProbeExporter(
            CrackProbe referenceProbe ,
            Func<IFileWriter> textWriterFactory )
            : base( referenceProbe , textWriterFactory )
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            LineProbeExporter.ExportLineHeader( 0 , Writer , LengthUnitName , Is3dProbe , "L" ) ;
            // The number of header groups comes from the reference probe's width lines, while
            // ExportProbeSpecificValues writes one group per tracked width line, so both counts
            // must match for the columns to align.
            LineProbeExporter.ExportLinesHeader( ReferenceProbe.ReferenceWidthLines.Count , Writer , LengthUnitName , Is3dProbe , "W" ) ;
        }

        protected override void ExportProbeSpecificValues( IComputedCrackProbe trackedProbe )
        {
            LineProbeExporter.ExportLineValues( trackedProbe.TrackedGuidingLine , Writer , Is3dProbe ) ;
            LineProbeExporter.ExportLinesValues( trackedProbe.TrackedWidthLines , Writer , Is3dProbe ) ;
        }
    }
}
