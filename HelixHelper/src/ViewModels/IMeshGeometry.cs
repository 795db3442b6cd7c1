using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
    /// <summary>
    /// A mesh that takes the positions, triangles and texture coordinates built by OptimizedMeshBuilder.
    /// </summary>
    public interface IMeshGeometry
    {
        void Update(IReadOnlyList<Point3D> newPositions, IReadOnlyList<int> newTriangleIndices,
            IReadOnlyList<Point> newImageTextureCoordinates, IReadOnlyList<Point> newMapTextureCoordinates);
    }
}
