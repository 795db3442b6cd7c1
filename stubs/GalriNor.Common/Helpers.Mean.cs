// Stand-in for GalriNor.Common, which no registry here serves: the mean (centroid) of points.
using GalriNor.Types.Geometry;

namespace GalriNor.Common
{
    public static partial class Helpers
    {
        public static Point3D Mean(this IReadOnlyCollection<Point3D> points) =>
            new Point3D(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
    }
}
