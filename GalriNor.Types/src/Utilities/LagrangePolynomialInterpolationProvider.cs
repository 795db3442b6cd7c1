using System.Collections.Generic;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Provides the Lagrange interpolation.
    /// </summary>
    [PublicAPI]
    public class LagrangePolynomialInterpolationProvider : IInterpolationProvider
    {
        /// <summary>
        /// Evaluates the Lagrange interpolation using the <see cref="LagrangeInterpolationPolynomial.InterpolateValue"/> method.
        /// </summary>
        /// <remarks>
        /// If there are two different indexes i and j such that <c>xValues[i] == xValues[j]</c>
        /// i.e. there is more than one y-value for an x-value then an exception is thrown.
        /// If <paramref name="yValues"/> has more elements than <paramref name="xValues"/> 
        /// then an exception is thrown.
        /// </remarks>
        /// <param name="xValues">The list of all known x-values.</param>
        /// <param name="yValues">The list of y-values corresponding to the x-values.</param>
        /// <param name="x">The x-value where we want to interpolate.</param>
        /// <returns>Returns the corresponding y-value.</returns>
        [Pure]
        public double InterpolateValue(IReadOnlyList<double> xValues, IEnumerable<double> yValues, double x)
        {
            // All validation and exceptions come from
            // LagrangeInterpolationPolynomial.InterpolateValue.
            return LagrangeInterpolationPolynomial.InterpolateValue(xValues, yValues, x);
        }
    }
}
