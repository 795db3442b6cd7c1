/*
 * Writes each tracked line probe state to its own numbered VTK file. The file holds a two-vertex
 * line strip running from the line's start point to its end point. Each computed value of the
 * probe is written as a scalar array that repeats the single value on both vertices. No header is
 * written, and nothing is released on dispose.
 */
using System.Collections.Generic ;
using Privenex.Domain.Methods.Values ;
using Privenex.Domain.Outputs.Exporters ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.Reference ;
using GalriNor.Types.Geometry ;
using Utility.Export.Common ;
using Utility.Export.Vtk ;

namespace Privenex.Domain.Persistence.Exporters.Probes.Vtk
{
    internal sealed class VtkLineProbeExporter : IProbeExporter<IComputedLineProbe>
    {
        public int SequenceNumber { get ; private set ; }

        private const string ExportSubDir = "VtkLines" ;
        private const string ExportTitle = "Privenex Line Export" ;

        private readonly VtkProbeExporter _exporter ;

        /// <summary>
        /// One strip joins vertex 0 (start) to vertex 1 (end) and is shared by every file.
        /// </summary>
        private readonly IndexedShape[] _referenceLines = new[] { new IndexedShape( new[] { 0 , 1 } ) } ;

        private readonly Dictionary<ProbeValueId , ComputedValue> _computedValues = new Dictionary<ProbeValueId , ComputedValue>() ;

        public VtkLineProbeExporter( LineProbe referenceProbe , string dataPath , bool isBinary )

        {
            _exporter = new VtkProbeExporter( referenceProbe , dataPath , ExportSubDir , isBinary ) ;
        }

        public void ExportHeader()
        {
        }

        public void ExportProbe( IComputedLineProbe trackedProbe )
        {
            using var writer = _exporter.CreateDisposableWriter( SequenceNumber++ ) ;
            var export = new VtkExporter( writer ) ;
            ExportVtk( trackedProbe , export ) ;
        }

        private void ExportVtk( IComputedLineProbe trackedProbe , IFloatDataMeshExporter exporter )
        {
            Point3D? start = trackedProbe.TrackedLine?.Pt0 ;
            // If there is no tracked line, both points are null and the vertices stay at their
            // array defaults.
            Point3D? end = trackedProbe.TrackedLine?.Pt1 ;
            var vertices = VtkConversion.ToVertices3D( new[] { start , end } ) ;

            exporter.ExportMesh( ExportTitle , trackedProbe.TimeStampSeconds , vertices , IndexedShapeKind.LineStrip , _referenceLines ) ;

            // Computed values are copied into a dictionary that is reused from call to call.
            trackedProbe.CopyComputedValues( _computedValues ) ;
            foreach( var kvp in _computedValues )
            {
                var valueType = kvp.Key.ValueType ;
                var value = kvp.Value.Value ;
                // Point data needs one value per vertex, so the single value for the whole probe
                // is copied onto both ends.
                exporter.WriteScalars( valueType.ToString() , new double?[] { value , value } ) ;
            }
        }

        public void ExportProbe( IComputedProbe trackedProbe )
        {
            ExportProbe( ( IComputedLineProbe )trackedProbe ) ;
        }

        public void Dispose()
        {
            // Nothing to dispose...
        }
    }
}
