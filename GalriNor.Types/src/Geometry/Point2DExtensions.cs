/*
 * Converts lists of 2D points into new arrays, either lifting each point to a Point3D through its
 * own ToPoint3D or shifting it by random X and Y offsets. The input list is read by index and
 * never modified.
 */
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry;

public static class Point2DExtensions
{
    [Pure]
    public static Point3D[] ToPoints3D(this IReadOnlyList<Point2D> pts2D)
    {
        var pts3D = new Point3D[pts2D.Count];
        for (var i = 0; i < pts3D.Length; i++)
            pts3D[i] = pts2D[i].ToPoint3D();
        return pts3D;
    }

    [Pure]
    public static Point3D?[] ToPoints3D(this IReadOnlyList<Point2D?> pts2D)
    {
        var pts3D = new Point3D?[pts2D.Count];
        // The null-conditional call leaves null entries as null at the same index instead of
        // throwing.
        for (var i = 0; i < pts3D.Length; i++)
            pts3D[i] = pts2D[i]?.ToPoint3D();
        return pts3D;
    }

    [Pure]
    public static Point2D[] ToRandomizedPoints(this IReadOnlyList<Point2D> pts2D, double uniformJitter)
    {
        if (uniformJitter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(uniformJitter), "Value must be positive.");

        var ptsRndTs = new Point2D[pts2D.Count];
        // The generator gets the bounds -uniformJitter and uniformJitter, and each call builds its
        // own generator. X and Y below take separate draws, so each point moves independently on
        // both axes.
        var rnd = new UniformRandomNumberGeneratorTs(-uniformJitter, uniformJitter);

        for (var i = 0; i < ptsRndTs.Length; i++)
            ptsRndTs[i] = pts2D[i] + new Point2D(rnd.NextDouble(), rnd.NextDouble());

        return ptsRndTs;
    }
}
