/*
 * Exports trans line probes as rows. After the base time column come the tracked line's columns,
 * prefixed L, then one group per width line, prefixed W.
 */
using System ;
using Privenex.Domain.Persistence.Exporters.Probes.Common ;
using Privenex.Domain.Persistence.Exporters.Writers ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.Reference ;

namespace Privenex.Domain.Persistence.Exporters.Probes
{
    internal class TransLineProbeExporter : FileProbeExporter<TransLineProbe , IComputedTransLineProbe>
    {
        public TransLineProbeExporter(
            TransLineProbe referenceProbe ,
            Func<IFileWriter> textWriterFactory )
            : base( referenceProbe , textWriterFactory )
        {
        }

        protected override void ExportProbeSpecificHeader()
        {
            LineProbeExporter.ExportLineHeader( 0 , Writer , LengthUnitName , Is3dProbe , "L" ) ;
            // The header count comes from the reference width lines, and the value count from the
            // tracked width lines, so these must match to keep the columns aligned.
            LineProbeExporter.ExportLinesHeader( ReferenceProbe.ReferenceWidthLines.Count , Writer , LengthUnitName , Is3dProbe , "W" ) ;
        }

        protected override void ExportProbeSpecificValues( IComputedTransLineProbe trackedProbe )
        {
            LineProbeExporter.ExportLineValues( trackedProbe.TrackedLine , Writer , Is3dProbe ) ;
            LineProbeExporter.ExportLinesValues( trackedProbe.TrackedWidthLines , Writer , Is3dProbe ) ;
        }
    }
}
