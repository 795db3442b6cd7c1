using System;
using System.Runtime.CompilerServices;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// An interpolation structure to quickly get function values using linear interpolation.
    /// </summary>
    public class FloatLinearLookupTable
    {
        private readonly float _xStepSizeInv;
        private readonly float[] _x;
        private readonly float[] _values;

        /// <summary>
        /// Gets the lower x value used during construction.
        /// </summary>
        public float X0 { get; }

        /// <summary>
        /// Gets the upper x value used during construction.
        /// </summary>
        public float X1 { get; }

        /// <summary>
        /// Gets the function's definition as works via the interpolation.
        /// </summary>
        public Func<float, float> Func { get; }

        /// <summary>
        /// Gets the count of x values to interpolate (within the lookup table).
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatLinearLookupTable"/> class.
        /// </summary>
        /// <param name="x0">The lower x value.</param>
        /// <param name="x1">The greater x value.</param>
        /// <param name="func">The function for which to interpolate.</param>
        /// <param name="countPerInt">
        /// The precision parameter: the count of x values placed between integer component
        /// x values.
        /// </param>
        public FloatLinearLookupTable(float x0, float x1, Func<float, float> func, int countPerInt)
        {
            if (x1 <= x0) throw new ArgumentOutOfRangeException(nameof(x1), "x0 must be < x1.");
            if (countPerInt < 1) throw new ArgumentOutOfRangeException(nameof(countPerInt), "countPerInt must be at least 1.");

            X0 = x0;
            X1 = x1;
            Func = func ?? throw new ArgumentNullException(nameof(func));
            // The range is split into at least one step per unit; e.g. x0=0, x1=2.5, countPerInt=4
            // gives Count = 11 grid points, spaced 0.25 apart.
            Count = (int) Math.Ceiling((x1 - x0)*countPerInt) + 1;

            _xStepSizeInv = (Count - 1)/(x1 - x0);
            // One extra point past X1 is stored so GetValueLinear can read indexLow + 1 when x
            // equals X1.
            _x = new float[Count + 1];
            _values = new float[Count + 1];

            for (int counter = 0; counter < Count + 1; counter++)
            {
                float x = x0 + counter*(x1 - x0)/(Count - 1);
                _x[counter] = x;
                _values[counter] = func(x);
            }
        }

        /// <summary>
        /// Gets the function value of <paramref name="x"/> by its value from the x-value closest to <paramref name="x"/>.
        /// </summary>
        /// <param name="x">The x value for which to get the function value.</param>
        /// <returns>The function value at <paramref name="x"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetValueNearest(float x)
        {
            // Adding 0.5 before truncation rounds to the nearest grid point for x >= X0; no range
            // check is made, so x outside the grid can throw.
            int indexLow = (int) ((x - X0)*_xStepSizeInv + 0.5);
            return _values[indexLow];
        }

        /// <summary>
        /// Gets the function value of <paramref name="x"/> by its value from linear interpolation.
        /// </summary>
        /// <param name="x">The x value for which to get the function value.</param>
        /// <returns>The interpolated function value at <paramref name="x"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetValueLinear(float x)
        {
            // Truncation gives the grid point at or below x; x below X0 or beyond the extra point
            // throws IndexOutOfRangeException.
            int indexLow = (int) ((x - X0)*_xStepSizeInv);
            float v0 = _values[indexLow];
            float v1 = _values[indexLow + 1];

            // frac is in [0, 1) for x inside the grid, scaled by the inverse step.
            float frac = (x - _x[indexLow])*_xStepSizeInv;
            return (1 - frac)*v0 + frac*v1;
        }
    }
}
