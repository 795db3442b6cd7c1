/*
 * Builds output file paths and VTK writers for one probe. Files go into a subdirectory of the data
 * path, which the constructor creates if it does not exist, and are named from the probe's
 * recommended prefix and a sequence number. CreateDisposableWriter creates the file and returns a
 * binary or ASCII writer, chosen by the flag given at construction.
 */
using System.IO ;
using Privenex.Domain.Outputs.Exporters ;
using Privenex.Domain.Probes.Reference ;
using Utility.Export.Vtk ;

namespace Privenex.Domain.Persistence.Exporters.Probes.Vtk
{
    internal class VtkProbeExporter
    {
        private readonly Probe _referenceProbe ;

        private readonly bool _isBinary ;
        private readonly string _filesDir ;

        public VtkProbeExporter( Probe referenceProbe , string dataPath , string vtkExportSubDir , bool isBinary )
        {
            _isBinary = isBinary ;
            _referenceProbe = referenceProbe ;

            _filesDir = Path.Combine( dataPath , vtkExportSubDir ) ;
            // Creating the directory up front lets every later File.Create call write straight
            // into it.
            if( !Directory.Exists( _filesDir ) ) Directory.CreateDirectory( _filesDir ) ;
        }

        private string GetFilePath( int sequenceNumber )
        {
            var fileName = VtkFileSequence.GetFileName( _referenceProbe.GetRecommendedFilePrefix() , sequenceNumber ) ;
            return Path.Combine( _filesDir , fileName ) ;
        }

        public IVtkWriter CreateDisposableWriter( int sequenceNumber )
        {
            // File.Create overwrites an existing file of the same name, so reusing a sequence
            // number replaces that file.
            var fileStream = File.Create( GetFilePath( sequenceNumber ) ) ;
            // The writer owns the file stream (disposeStream: true), so disposing the writer
            // closes the file.
            return _isBinary ? VtkBinaryWriter.Create( fileStream , disposeStream: true ) : VtkAsciiWriter.Create( fileStream , disposeStream: true ) ;
        }
    }
}
