/*
 * Writes each tracked bend line probe state to its own VTK file, numbered by a counter that rises
 * with every export. Each file holds the tracked points as one line strip, plus one scalar array
 * for each extended value set. Extended values are given per segment between consecutive points,
 * so they are averaged onto the vertices before writing. No header is written, and the exporter
 * releases nothing of its own when disposed.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using Privenex.Domain.Methods.Values ;
using Privenex.Domain.Outputs.Exporters ;
using Privenex.Domain.Persistence.Resources ;
using Privenex.Domain.Probes ;
using Privenex.Domain.Probes.Reference ;
using GalriNor.Types.Geometry ;
using Utility.Export.Common ;
using Utility.Export.Vtk ;

namespace Privenex.Domain.Persistence.Exporters.Probes.Vtk
{
    internal sealed class VtkBendLineProbeExporter : IProbeExporter<IComputedBendLineProbe>
    {
        /// <summary>
        /// Starts at zero and rises by one after each file is created, so the files are numbered 0,
        /// 1, 2 and so on.
        /// </summary>
        public int SequenceNumber { get ; private set ; }

        private const string ExportSubDir = "VtkBendLines" ;
        private const string ExportTitle = "Privenex BendLine Export" ;

        private readonly VtkProbeExporter _exporter ;

        private readonly IndexedShape[] _referenceLines ;

        private readonly Dictionary<ProbeValueId , double?[]> _extendedValues = new Dictionary<ProbeValueId , double?[]>() ;
        /// <summary>
        /// A buffer reused for every value type. It has one entry per reference point, which means
        /// one per vertex.
        /// </summary>
        private readonly double?[] _vertexValues ;

        public VtkBendLineProbeExporter( BendLineProbe referenceProbe , string dataPath , bool isBinary )

        {
            _exporter = new VtkProbeExporter( referenceProbe , dataPath , ExportSubDir , isBinary ) ;
            _vertexValues = new double?[referenceProbe.ReferencePointCount] ;

            // The strip lists every point; e.g. 5 points give indices 0..4.
            var idcs = Enumerable.Range( 0,referenceProbe.ReferencePointCount ).ToArray() ;
            // One strip covers every point in order.
            _referenceLines = new[] { new IndexedShape( idcs ) } ;
        }

        public void ExportHeader()
        {
        }

        public void ExportProbe( IComputedBendLineProbe trackedProbe )
        {
            // Post-increment: the current number names the file, then the counter moves on. The
            // using declaration closes the file when the method returns.
            using var writer = _exporter.CreateDisposableWriter( SequenceNumber++ ) ;
            var export = new VtkExporter( writer ) ;
            ExportVtk( trackedProbe , export ) ;
        }

        private void ExportVtk( IComputedBendLineProbe trackedProbe , IFloatDataMeshExporter exporter )
        {
            var vertices = VtkConversion.ToVertices3D( trackedProbe.GetAllTrackedPoints() ) ;

            exporter.ExportMesh( ExportTitle , trackedProbe.TimeStampSeconds , vertices , IndexedShapeKind.LineStrip , _referenceLines ) ;

            // Extended values are copied into a dictionary that is reused from call to call.
            trackedProbe.CopyExtendedValues( _extendedValues ) ;
            foreach( var kvp in _extendedValues )
            {
                var valueType = kvp.Key.ValueType ;

                // The shared buffer is overwritten for each value type before it is written, so
                // each scalar array holds only that type's averages.
                AverageSegmentValuesToVertices( kvp.Value , _vertexValues ) ;
                exporter.WriteScalars( valueType.ToString() , _vertexValues ) ;
            }

        }

        /// <summary>
        /// Averages per-segment values onto vertices. Each end vertex takes its one neighbouring
        /// segment, and each inner vertex takes the mean of its two adjacent segments, or the
        /// non-null one if the other is null. For example, segments [2, 4, null] give vertices [2,
        /// 3, 4, null].
        /// </summary>
        internal static void AverageSegmentValuesToVertices( IReadOnlyList<double?> segmentValues , IList<double?> vertexValues )
        {
            // Requires exactly one more vertex than segments. Any other count throws before a
            // vertex is written.
            if( segmentValues.Count + 1 != vertexValues.Count ) throw new ArgumentOutOfRangeException( nameof( vertexValues ) , string.Format(Strings.NumberOfVerticesMustBe0Got1,segmentValues.Count + 1, vertexValues.Count ) ) ;

            vertexValues[0] = segmentValues[0] ;
            vertexValues[vertexValues.Count - 1] = segmentValues[segmentValues.Count - 1] ;
            for( int i = 1 ; i < vertexValues.Count - 1 ; i++ )
            {
                var left = segmentValues[i - 1] ;
                var right = segmentValues[i] ;
                if( left == null )
                {
                    vertexValues[i] = right ;
                }
                else if( right == null )
                {
                    vertexValues[i] = left ;
                }
                else
                {
                    // Reached only when both neighbours have values. Two nulls are caught by the
                    // first branch and give null.
                    vertexValues[i] = ( left.Value + right.Value ) * 0.5 ;
                }
            }
        }

        public void ExportProbe( IComputedProbe trackedProbe )
        {
            ExportProbe( ( IComputedBendLineProbe )trackedProbe ) ;
        }

        public void Dispose()
        {
            // Nothing to dispose...
        }
    }
}
