/*
 * Writes each tracked DIC area probe state to its own numbered VTK file as a polygon mesh. The
 * polygons and texture coordinates are built from the reference mesh once, in the constructor, and
 * reused for every file. The vertices come from the tracked points, so the tracked points must
 * follow the reference mesh's point order. Each file then gets scalar arrays for E1Percent,
 * E2Percent and ExyPercent, vector arrays for RefPosChange, E1VecPercent and E2VecPercent, and one
 * StrainTensorPercent tensor array.
 */
using System.Collections.Generic ;
using System.Linq ;
using Privenex.Domain.Calibrations ;
using Privenex.Domain.Methods.Values ;
using Privenex.Domain.Outputs.Exporters ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.AreaSpecifics ;
using Privenex.Domain.Probes.Reference ;
using GalriNor.Calibration ;
using GalriNor.Types.Geometry ;
using Utility.Export.Common ;
using Utility.Export.Vtk ;
using Vertex2D = Utility.Export.Common.Vertex2D ;

namespace Privenex.Domain.Persistence.Exporters.Probes.Vtk
{
    internal sealed class VtkDicAreaProbeExporter : IProbeExporter<IComputedDicAreaProbe>
    {
        public int SequenceNumber { get ; private set ; }

        private const string ExportSubDir = "VtkAreas" ;
        private const string ExportTitle = "Privenex DicArea Export" ;

        private readonly VtkProbeExporter _exporter ;

        private readonly IndexedShape[] _referencePolygons ;
        private readonly Vertex2D[] _referenceTexCoords ;

        public VtkDicAreaProbeExporter( DicAreaProbe referenceProbe , ITextureCoordinateMapper mapper , string dataPath , bool isBinary )

        {
            _exporter = new VtkProbeExporter( referenceProbe , dataPath , ExportSubDir , isBinary ) ;

            // Built once, because the triangle topology and the texture coordinates depend only on
            // the reference mesh.
            _referencePolygons = VtkConversion.ToIndexedPolygons( referenceProbe.Mesh.Triangles ) ;
            _referenceTexCoords = VtkConversion.ToTexCoords( referenceProbe.Mesh.Points , mapper ) ;
        }

        public void ExportHeader()
        {
        }

        public void ExportProbe( IComputedDicAreaProbe trackedProbe )
        {
            // The current sequence number names the file and then advances. The using declaration
            // closes the file on return.
            using var writer = _exporter.CreateDisposableWriter( SequenceNumber++ ) ;
            var export = new VtkExporter( writer ) ;
            ExportVtk( trackedProbe , export ) ;
        }

        private void ExportVtk( IComputedDicAreaProbe trackedProbe , IFloatDataMeshExporter exporter )
        {
            var vertices = VtkConversion.ToVertices3D( trackedProbe.TrackedPoints ) ;

            exporter.ExportMesh( ExportTitle , trackedProbe.TimeStampSeconds , vertices , IndexedShapeKind.Polygons , _referencePolygons ) ;

            // Every file receives the same reference texture coordinates.
            exporter.WriteTexCoords( "RefTCoords" , _referenceTexCoords ) ;

            var mapValueTypes = new List<MapValueType>()
                                {
                                    MapValueType.E1Percent,
                                    MapValueType.E2Percent,
                                    MapValueType.ExyPercent,
                                } ;

            foreach( var valueType in mapValueTypes )
            {
                var values = trackedProbe.GetMapValues( valueType ) ;

                // Each array is named after its enum member, for example E1Percent.
                exporter.WriteScalars( valueType.ToString() , values.ToList() ) ;
            }

            var vectorValueTypes = new MapVectorType[] { MapVectorType.RefPosChange , MapVectorType.E1VecPercent , MapVectorType.E2VecPercent } ;
            foreach( var valueType in vectorValueTypes )
            {
                var vectors = trackedProbe.GetMapVectors( valueType ) ;
                // Nulls are kept during conversion, so each vector stays on its vertex.
                exporter.WriteVectors( valueType.ToString() , VtkConversion.ToVectors3D( vectors ) ) ;
            }

            var tensorValueTypes = new MapTensorType[] { MapTensorType.StrainTensorPercent } ;
            foreach( var valueType in tensorValueTypes )
            {
                var tensors = trackedProbe.GetMapTensors( valueType ) ;
                // The 2D tensors are written as 3x3 tensors whose z components are zero.
                exporter.WriteTensors( valueType.ToString() , VtkConversion.ToTensors3D( tensors ) ) ;
            }
        }

        public void ExportProbe( IComputedProbe trackedProbe )
        {
            // Non-generic entry point. Any other probe type makes this cast throw.
            ExportProbe( ( IComputedDicAreaProbe )trackedProbe ) ;
        }

        public void Dispose()
        {
            // Nothing to dispose...
        }
    }
}
