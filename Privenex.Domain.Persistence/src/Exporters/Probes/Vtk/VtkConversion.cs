/*
 * Converts domain geometry and values into the element types the VTK exporter writes. Each method
 * returns one output entry per input entry, in input order, so the results line up with the mesh's
 * vertex or cell indices. A missing input entry becomes null, or the array's default entry,
 * instead of being dropped.
 */
using System.Collections.Generic ;
using Privenex.Domain.Calibrations ;
using Privenex.Domain.Methods.Values ;
using Privenex.Domain.Probes.AreaSpecifics ;
using GalriNor.Calibration ;
using GalriNor.Types.Geometry ;
using GalriNor.Types.Geometry.Lines ;
using GalriNor.Types.Geometry.Transforms ;
using GalriNor.Types.PolygonArea ;
using GalriNor.Types ;
using Utility.Export.Common ;
using Tensor3D = Utility.Export.Common.Tensor3D ;
using Vector3D = Utility.Export.Common.Vector3D ;
using Vertex2D = Utility.Export.Common.Vertex2D ;
using Vertex3D = Utility.Export.Common.Vertex3D ;

namespace Privenex.Domain.Persistence.Exporters.Probes.Vtk
{
    internal static class VtkConversion
    {

        /// <summary>
        /// Embeds each 2D tensor in a 3x3 tensor. The nine arguments put Xx and Xy in the first
        /// row, Xy and Yy in the second, and zero in every z-related component. Null tensors map to
        /// null.
        /// </summary>
        public static List<Tensor3D> ToTensors3D( IEnumerable<SimpleTensor2D?> tensors )
        {
            var result = new List<Tensor3D>() ;
            foreach( var tensor in tensors )
            {
                var vtkTensor = tensor.HasValue ? new Tensor3D( tensor.Value.Xx,
                                                                tensor.Value.Xy,
                                                                0,
                                                                tensor.Value.Xy,
                                                                tensor.Value.Yy,
                                                                0  ,
                                                                0,
                                                                0,
                                                                0) : null ;
                result.Add( vtkTensor ) ;
            }
            return result ;
        }

        public static List<Vector3D> ToVectors3D( IEnumerable<GalriNor.Types.Geometry.Transforms.Vector3D?> vectors )
        {
            var result = new List<Vector3D>() ;
            foreach( var vector in vectors )
            {
                // Copies X, Y and Z into the export vector type. A null input stays null, so the
                // indices remain aligned.
                Vector3D vtkVector = vector.HasValue ? new Vector3D( vector.Value.X , vector.Value.Y , vector.Value.Z ) : null ;
                result.Add( vtkVector ) ;
            }

            return result ;
        }

        public static Vertex3D[] ToVertices3D( IReadOnlyList<Point3D?> points )
        {
            var result = new Vertex3D[points.Count] ;
            for( int i = 0 ; i < points.Count ; i++ )
            {
                var point = points[i] ;
                // A point with no value is left at the array default instead of being removed, so
                // the vertex indices used by the shapes stay valid.
                if( point.HasValue )
                {
                    result[i] = new Vertex3D( point.Value.X , point.Value.Y , point.Value.Z ) ;
                }
            }

            return result ;
        }

        public static Vertex2D[] ToTexCoords( IReadOnlyList<Point3D> worldPoints , ITextureCoordinateMapper mapper )
        {
            var result = new Vertex2D[worldPoints.Count] ;

            for( int i = 0 ; i < worldPoints.Count ; i++ )
            {
                var worldPt = worldPoints[i] ;
                // The mapper's second output is discarded. A null result leaves that texture
                // coordinate at its default.
                var texCoords = mapper.MapToRelativeCoordinates( worldPt , out _ ) ;
                if( texCoords != null )
                {
                    result[i] = new Vertex2D( texCoords.Value.X , texCoords.Value.Y ) ;
                }
            }

            return result ;
        }

        public static IndexedShape[] ToIndexedPolygons( IReadOnlyList<PlaneIndexedTriangle> triangles )
        {
            var result = new IndexedShape[triangles.Count] ;
            for( int i = 0 ; i < triangles.Count ; i++ )
            {
                var tri = triangles[i] ;
                // Each triangle becomes a three-index polygon that uses its indices into the point
                // list and keeps the triangle's vertex order.
                result[i] = new IndexedShape( new[] { tri.IdxA , tri.IdxB , tri.IdxC } ) ;
            }

            return result ;
        }
    }
}
