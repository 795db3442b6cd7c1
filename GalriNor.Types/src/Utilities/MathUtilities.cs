using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Angle conversions, tolerant comparisons and fast integer rounding used by the geometry types.
    /// </summary>
    public static class MathUtilities
    {
        /// <summary>The default tolerance of the approximate comparisons.</summary>
        public const double Eps1EM6 = 1E-06;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double DegToRad(double deg) => deg * (Math.PI / 180.0);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RadToDeg(this double rad) => rad * (180.0 / Math.PI);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

        /// <summary>Maps an angle in radians to the range (-π, π].</summary>
        [Pure]
        public static double NormalizeAngleRadToPi(double angleRad)
        {
            var a = Math.IEEERemainder(angleRad, 2.0 * Math.PI);
            return a <= -Math.PI ? a + 2.0 * Math.PI : a;
        }

        /// <summary>Maps an angle in radians to the range [0, 2π).</summary>
        [Pure]
        public static double NormalizeAngleRadTo2Pi(this double angleRad)
        {
            var a = angleRad % (2.0 * Math.PI);
            return a < 0 ? a + 2.0 * Math.PI : a;
        }

        /// <summary>True when <paramref name="a"/> and <paramref name="b"/> differ by at most <paramref name="eps"/>.</summary>
        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool AlmostEqual(double a, double b, double eps = Eps1EM6) => Math.Abs(a - b) <= eps;

        [Pure]
        public static double Min(params double[] values)
        {
            var min = values[0];
            for (var i = 1; i < values.Length; i++) min = Math.Min(min, values[i]);
            return min;
        }

        [Pure]
        public static double Max(params double[] values)
        {
            var max = values[0];
            for (var i = 1; i < values.Length; i++) max = Math.Max(max, values[i]);
            return max;
        }

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsFinite(this double value) => double.IsFinite(value);

        /// <summary>
        /// Rounds <paramref name="value"/> to the coarsest decimal step (…, 0.1, 1, 10, …) whose
        /// result stays within <paramref name="maxDiff"/> of it.
        /// </summary>
        [Pure]
        public static double RoundToNiceNumberWithin(this double value, double maxDiff)
        {
            if (!(maxDiff > 0) || !double.IsFinite(value) || double.IsInfinity(maxDiff))
                return value;

            // A step of at most 2 * maxDiff always rounds within maxDiff; coarser steps are taken
            // while they still do.
            var step = Math.Pow(10, Math.Floor(Math.Log10(2 * maxDiff)));
            while (Math.Abs(Math.Round(value / (step * 10)) * step * 10 - value) <= maxDiff && step * 10 <= Math.Abs(value))
                step *= 10;
            return Math.Round(value / step) * step;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Swap<T>(ref T a, ref T b) => (a, b) = (b, a);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastFloor(this double value) => (int)Math.Floor(value);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCeil(this double value) => (int)Math.Ceiling(value);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastRoundDown(this float value) => (int)MathF.Floor(value);

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastRoundTowardsZero(this double value) => (int)value;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastRoundAwayFromZero(this double value) => (int)(value < 0 ? Math.Floor(value) : Math.Ceiling(value));

        /// <returns>The value as an int when it is exactly integral and in range, else null.</returns>
        [Pure]
        public static int? ToExactInt(this double value)
            => value >= int.MinValue && value <= int.MaxValue && Math.Floor(value) == value ? (int)value : null;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEven(this int value) => (value & 1) == 0;

        [Pure, MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsOdd(this int value) => (value & 1) != 0;
    }
}
