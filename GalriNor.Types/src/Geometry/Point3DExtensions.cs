/*
 * Converts lists of 3D points to 2D by dropping Z, keeping nulls in the nullable overload, and
 * averages a list of points component-wise.
 */
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry;

public static class Point3DExtensions
{
    [Pure]
    public static Point2D[] ToPoints2DNoZ(this IReadOnlyList<Point3D> pts3D)
    {
        var pts2D = new Point2D[pts3D.Count];
        for (var i = 0; i < pts2D.Length; i++)
            pts2D[i] = pts3D[i].ToPoint2DNoZ();
        return pts2D;
    }

    [Pure]
    public static Point2D?[] ToPoints2DNoZ(this IReadOnlyList<Point3D?> pts3D)
    {
        var pts2D = new Point2D?[pts3D.Count];
        for (var i = 0; i < pts2D.Length; i++)
            pts2D[i] = pts3D[i]?.ToPoint2DNoZ();
        return pts2D;
    }

    [Pure]
    public static Point3D GetMean(this IReadOnlyList<Point3D> pts)
    {
        var len = pts.Count;

        // An empty list has no mean, and 1 / len would divide by zero.
        if (len == 0)
            throw new ArgumentOutOfRangeException(nameof(pts));

        // Starts at the origin, sums the points, then scales by 1 / len. For (0,0,0) and (2,4,6),
        // the sum (2,4,6) times 0.5 gives (1,2,3).
        var sum = default(Point3D);

        for (var i = 0; i < len; i++)
            sum += pts[i];

        return sum * (1.0 / len);
    }
}
