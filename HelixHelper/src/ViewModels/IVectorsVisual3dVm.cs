using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
    /// <summary>
    /// A visual that shows vectors as pairs of points.
    /// </summary>
    public interface IVectorsVisual3dVm
    {
        void ReinitializeVectors(int numPoints);

        void UpdateVectors(IEnumerable<Point3D> vectorPoints);

        void ClearVectors();
    }
}
