using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Error statistics over paired points or values.
    /// </summary>
    public static class StatsOps
    {
        /// <summary>
        /// Computes the Root Mean Square Error (RMSE) between two sets of points.
        /// </summary>
        /// <typeparam name="T">Type of points.</typeparam>
        /// <param name="pts0">Points to compare from.</param>
        /// <param name="pts1">Points to compare to.</param>
        /// <returns>The RMSE, according to https://en.wikipedia.org/wiki/Root-mean-square_deviation.</returns>
        [Pure]
        public static double ComputeRmse<T>(
            IEnumerable<T> pts0,
            IEnumerable<T> pts1) where T : struct, IPoint<T>
        {
            var count = 0.0;
            // ZipExact pairs the sequences element by element; count is tallied inside the
            // selector because the sequences are enumerated only once.
            var sum = pts0
                .ZipExact(pts1, (p0, p1) =>
                {
                    count++;
                    return p0.SquaredDistanceTo(p1);
                })
                .Sum();
            // Empty input gives 0/0, which is NaN rather than an exception.
            return Math.Sqrt(sum / count);
        }

        /// <inheritdoc cref="ComputeRmse{T}(IEnumerable{T},IEnumerable{T})"/>
        [Pure]
        public static double ComputeRmse(
            IEnumerable<double> vs0,
            IEnumerable<double> vs1) =>
            ComputeRmse(
                vs0.Select(pt => new Point2D(pt, 0)),
                vs1.Select(pt => new Point2D(pt, 0)));

        [Pure]
        public static double CalculateRmsFromDiffs(this IEnumerable<double> diffs, int? pointCount = default)
        {
            var sum = 0.0;
            var count = 0;
            foreach (var diff in diffs)
            {
                sum += diff * diff;
                count++;
            }
            return Math.Sqrt(sum / (pointCount ?? count));
        }

        /// <summary>
        /// Calculates combined RMSE from more RMSEs tagged by their point counts.
        /// </summary>
        /// <param name="errors">The RMSE with the number of points.</param>
        /// <returns>Combined RMSE.</returns>
        [Pure]
        public static double CombineRmse(params (double rmse, int count)[] errors)
        {
            var den = 0;
            // Weights each squared RMSE by its point count; e.g. (1, 1) and (3, 3) give sqrt((1 +
            // 27) / 4) ≈ 2.65.
            var num = errors.Sum(v =>
            {
                den += v.count;
                return v.count * v.rmse * v.rmse;
            });
            // A total count of zero would divide by zero, so it is rejected.
            if (den == 0)
            {
                throw new ArgumentException("At least one error must be present.", nameof(errors));
            }

            return Math.Sqrt(num / den);
        }
    }
}
