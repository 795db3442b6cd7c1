/*
 * Writes one probe as rows of fields through an IFileWriter. ExportHeader writes one header row,
 * and each ExportProbe call writes one value row, so the header must come first for the columns to
 * line up. Both rows use the same column order: an optional time column, then the columns a
 * subclass adds through ExportProbeSpecificHeader and ExportProbeSpecificValues, then one column
 * per supported value type of the reference probe. The two subclass hooks must therefore emit the
 * same number of fields in the same order. Disposing the exporter disposes the writer that the
 * factory built.
 */
using System;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Persistence.Exporters.Probes.Common
{
    /// <summary>
    /// TReferenceProbe supplies the column layout (length unit, 3D flag, supported value types),
    /// and TTrackedProbe supplies the values for each time step.
    /// </summary>
    internal abstract class FileProbeExporter< TReferenceProbe , TTrackedProbe > : IProbeExporter<TTrackedProbe>
        where TReferenceProbe : Probe
        where TTrackedProbe : IComputedProbe
    {
        protected const string PercentUnitName = "%" ;

        /// <summary>
        /// Becomes true after the first dispose, so later Dispose calls do not dispose the writer a
        /// second time.
        /// </summary>
        private bool _isDisposed ;

        protected readonly IFileWriter Writer ;
        protected TReferenceProbe ReferenceProbe { get ; }
        protected string LengthUnitName => ReferenceProbe.LengthUnitName ;

        protected bool Is3dProbe => ReferenceProbe.Is3D ;

        protected bool ExportTimeHeaderColumn { get ; set ; } = true ;
        protected bool ExportSingleComputedValues { get ; set ; } = true ;

        protected FileProbeExporter(
            TReferenceProbe referenceProbe ,
            Func<IFileWriter> textWriterFactory )
        {
            if( textWriterFactory == null ) throw new ArgumentNullException( nameof( textWriterFactory ) ) ;
            ReferenceProbe = referenceProbe ?? throw new ArgumentNullException( nameof( referenceProbe ) ) ;
            // The writer is created once here and shared by every header and value row for the
            // life of this exporter.
            Writer = textWriterFactory() ;
        }

        public void ExportHeader()
        {
            if( ExportTimeHeaderColumn ) Writer.WriteField( "Time [s]" ) ;

            ExportProbeSpecificHeader() ;

            if( ExportSingleComputedValues )
            {
                foreach( var valueType in ReferenceProbe.SupportedValueTypes )
                {
                    // The unit text depends on the probe's length unit name, and the column reads
                    // as the value type name followed by that unit in brackets.
                    var unitName = valueType.GetUnitName( ReferenceProbe.LengthUnitName ) ;

                    Writer.WriteField( $"{valueType} [{unitName}]" ) ;
                }
            }
            Writer.WriteEndLine() ;
        }

        protected abstract void ExportProbeSpecificHeader() ;

        #region Values

        public void ExportProbe( IComputedProbe trackedProbe )
        {
            // Non-generic entry point. A probe of any other type makes this cast throw
            // InvalidCastException before anything is written.
            ExportProbe( ( TTrackedProbe )trackedProbe ) ;
        }

        public void ExportProbe( TTrackedProbe trackedProbe )
        {
            if( trackedProbe == null ) throw new ArgumentNullException( nameof( trackedProbe ) ) ;

            // Written only when the header also got its time column, so both rows stay the same
            // width.
            if( ExportTimeHeaderColumn ) Writer.WriteField( trackedProbe.TimeStampSeconds ) ;

            ExportProbeSpecificValues( trackedProbe ) ;

            if( ExportSingleComputedValues )
            {
                // Walks the same SupportedValueTypes sequence as ExportHeader, which keeps each
                // value under its own header column.
                foreach( var valueType in ReferenceProbe.SupportedValueTypes )
                {
                    Writer.WriteField( trackedProbe.GetCurrentValue( valueType , false ).Value ) ;
                }
            }

            Writer.WriteEndLine() ;
        }

        protected abstract void ExportProbeSpecificValues( TTrackedProbe trackedProbe ) ;

        #endregion

        #region IDisposable

        private void Dispose( bool disposing )
        {
            // Repeated calls stop here, so the writer is disposed at most once.
            if( _isDisposed ) return ;
            if( disposing )
            {
                Writer.Dispose() ;
            }

            _isDisposed = true ;
        }

        public void Dispose()
        {
            Dispose( true ) ;
            // Suppresses finalization of this instance, because the writer has already been
            // released.
            GC.SuppressFinalize( this ) ;
        }

        #endregion
    }
}
