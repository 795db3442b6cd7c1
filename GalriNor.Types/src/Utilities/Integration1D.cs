using System;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Provides static methods to analytically and numerically compute integrals.
    /// </summary>
    public static class Integration1D
    {
        /// <summary>
        /// Computes the analytic integral.
        /// </summary>
        /// <param name="xMin">The lower border of the integral.</param>
        /// <param name="xMax">The upper border of the integral.</param>
        /// <param name="primitiveFunc">Method which evaluates the primitive function of the integral.</param>
        /// <returns>
        /// <c>primitiveFunc(xMax) - primitiveFunc(xMin)</c>, 
        /// i.e. an analytical value of the integral of the primitive function between <paramref name="xMin"/>
        /// and <paramref name="xMax"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">If xMin is greater than xMax.</exception>
        /// <exception cref="ArgumentNullException">If the <paramref name="primitiveFunc"/> is null.</exception>
        public static double ComputeAnalyticIntegral(double xMin, double xMax, Func<double, double> primitiveFunc)
        {
            // xMin == xMax is allowed and gives zero for any primitive function.
            if (xMin > xMax) throw new ArgumentOutOfRangeException(nameof(xMin));
            if (primitiveFunc == null) throw new ArgumentNullException(nameof(primitiveFunc));

            return primitiveFunc(xMax) - primitiveFunc(xMin);
        }

        /// <summary>
        /// Computes the numerical integral, using the trapezoidal rule with the given <paramref name="integrationStep"/>
        /// between <paramref name="xMin"/> and <paramref name="xMax"/>.
        /// </summary>
        /// <param name="xMin">The lower border of the integral.</param>
        /// <param name="xMax">The upper border of the integral.</param>
        /// <param name="func">Method which evaluates the function to integrate.</param>
        /// <param name="integrationStep">The integration step (e.g. 0.001).</param>
        /// <returns>
        /// The numerically approximated value of the integral.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If xMin is greater than xMax, or the integration step is less than, or equal to zero.
        /// </exception>
        /// <exception cref="ArgumentNullException">If the <paramref name="func"/> is null.</exception>
        public static double ComputeNumericalIntegral(
            double xMin,
            double xMax,
            Func<double, double> func,
            double integrationStep = 0.001d)
        {
            if (xMin > xMax) throw new ArgumentOutOfRangeException(nameof(xMin));
            if (func == null) throw new ArgumentNullException(nameof(func));
            if (integrationStep <= 0.0) throw new ArgumentOutOfRangeException(nameof(integrationStep));

            double numericalIntegration = 0;

            // x accumulates rounding error from repeated adding, so the count of steps may differ
            // slightly from (xMax - xMin) / integrationStep.
            for (double x = xMin; x < xMax; x += integrationStep)
            {
                // The last step is cut to end at xMax; e.g. range 0 to 1 with step 0.3 ends with a
                // step of 0.1.
                double step = Math.Min(integrationStep, xMax - x);
                // Each slice is a trapezoid, so func is called twice per slice, including the
                // shared edge points.
                double heightValue = (func(x) + func(x + step))/2.0;
                numericalIntegration += step*heightValue;
            }

            return numericalIntegration;
        }
    }
}
