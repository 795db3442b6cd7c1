using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Computes the Lagrange interpolation polynomial.
    /// </summary>
    [PublicAPI]
    public static class LagrangeInterpolationPolynomial
    {
        /// <summary>
        /// Interpolates a function value for a given x-value,
        /// whereas worked on a known x-y plane.
        /// </summary>
        /// <param name="xValues">The list of all known x-values.</param>
        /// <param name="yValues">The list of y-values corresponding to the x-values.</param>
        /// <param name="x">The x-value where we want to interpolate.</param>
        /// <returns>Returns the corresponding y-value.</returns>
        /// <remarks>
        /// If there are two different indexes i and j such that <c>xValues[i] == xValues[j]</c>
        /// i.e. there is more than one y-value for an x-value then an exception is thrown.
        /// If <paramref name="yValues"/> has more elements than <paramref name="xValues"/> 
        /// then an exception is thrown.
        /// </remarks>
        [Pure]
        public static double InterpolateValue(
            [NotNull] IReadOnlyList<double> xValues,
            [NotNull] IEnumerable<double> yValues,
            double x)
        {
            if (xValues == null) throw new ArgumentNullException(nameof(xValues));
            if (yValues == null) throw new ArgumentNullException(nameof(yValues));

            double result = 0;
            int counter = 0;
            // Each y value is paired with xValues by position; fewer y values than x values
            // silently leaves out the remaining terms.
            foreach (var yValue in yValues)
            {
                // The basis polynomial for j loops over all x values, so evaluation costs O(n²).
                result += yValue * GetLagrangeBasisPolynomialValue(counter, xValues, x);
                counter++;
            }

            return result;
        }

        [Pure]
        private static double GetLagrangeBasisPolynomialValue(
            int j,
            [NotNull] IReadOnlyList<double> xValues,
            double x)
        {
            double result = 1.0;
            var xj = xValues[j];

            for (int i = 0; i < xValues.Count; i++)
            {
                if (i != j)
                {
                    var xi = xValues[i];
                    var diff = xj - xi;
                    // Equal x values would divide by zero, so they throw instead; this is detected
                    // only when that basis term is reached.
                    if (diff == 0.0d)
                    {
                        throw new ArgumentOutOfRangeException(
                            nameof(xValues),
                            $"Cannot interpolate when x{j} and x{i} have the same value {xj}.");
                    }

                    // The product is 1 at xj and 0 at every other xi; e.g. xs 0,1,2 at x=0.5 with
                    // j=0 gives (0.5-1)/(0-1)·(0.5-2)/(0-2) = 0.375.
                    result *= (x - xi)/diff;
                }
            }

            return result;
        }
    }
}
