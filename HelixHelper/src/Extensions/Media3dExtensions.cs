/*
 * Converts GalriNor geometry values into WPF 3D types and provides shared sentinel points.
 * Nullable inputs map to NaN-filled points or vectors, so callers receive a value type that still
 * shows a value is missing. The fixed zero, one and NaN points are used elsewhere as a default
 * origin, an identity scale and a no-origin marker.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace HelixHelper.Extensions
{
    /// <summary>
    /// Extension methods geared towards visualisation.
    /// </summary>
    public static class Media3dExtensions
    {
        /// <summary>
        /// NaN in every component marks a missing point, because Point3D has no empty state of its
        /// own.
        /// </summary>
        public static readonly Point3D EmptyPoint = new(double.NaN, double.NaN, double.NaN);
        public static readonly Point3D ZeroPoint = new(0, 0, 0);
        public static readonly Point3D OnePoint = new(1, 1, 1);
        public static readonly Vector3D EmptyVector = new(double.NaN, double.NaN, double.NaN);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static System.Windows.Point ToImageTextureMPoint(this Point2D pt, Size2I imageSize)
        {
            // Maps a pixel index to the centre of that pixel in 0..1 texture coordinates, e.g.
            // pixel 0 of an image 4 wide gives 0.125 and pixel 3 gives 0.875.
            return new((pt.X + 0.5d) / imageSize.Width, (pt.Y + 0.5d) / imageSize.Height);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D ToMPoint3D(this GalriNor.Types.Geometry.Point3D pt)
        {
            return new(pt.X, pt.Y, pt.Z);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point3D ToMPoint3D(this GalriNor.Types.Geometry.Point3D? pt)
        {
            // A null input returns the NaN point rather than the origin, so a missing value is not
            // mistaken for (0,0,0).
            if (pt == null) return EmptyPoint;
            return new(pt.Value.X, pt.Value.Y, pt.Value.Z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D ToMVector3D(this GalriNor.Types.Geometry.Transforms.Vector3D vec)
        {
            return new(vec.X, vec.Y, vec.Z);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3D ToMVector3D(this GalriNor.Types.Geometry.Transforms.Vector3D? vec)
        {
            if (vec == null) return EmptyVector;
            return new(vec.Value.X, vec.Value.Y, vec.Value.Z);
        }
    }
}
