using System;

namespace GalriNor.Types.Utilities
{
    public static class Quantiles
    {
        /// <summary>
        /// Median of <paramref name="values"/>, the mean of the two middle values for an even count.
        /// The array is sorted in place.
        /// </summary>
        public static double MedianInPlace(double[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (values.Length == 0) throw new ArgumentException("No values.", nameof(values));
            Array.Sort(values);
            var mid = values.Length / 2;
            return values.Length % 2 == 1 ? values[mid] : (values[mid - 1] + values[mid]) / 2.0;
        }
    }
}
