// Stand-in for GalriNor.Common, which no registry here serves: the mean (centroid) of points.
using GalriNor.Types.Geometry;

namespace GalriNor.Common
{
    public static partial class Helpers
    {
        public static Point3D Mean(this IReadOnlyList<Point3D> points) => points.GetMean();
    }
}
