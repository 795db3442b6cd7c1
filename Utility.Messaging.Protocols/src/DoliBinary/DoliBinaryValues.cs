using System;

namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// Base class for values sent from the device.
    /// </summary>
    public abstract class DoliBinaryValues
    {
        /// <summary>
        /// Value A.
        /// </summary>
        public double? ValueA { get; set; }

        /// <summary>
        /// Value B.
        /// </summary>
        public double? ValueB { get; set; }

        /// <summary>
        /// Value C.
        /// </summary>
        public double? ValueC { get; set; }

        /// <summary>
        /// Value D.
        /// </summary>
        public double? ValueD { get; set; }

        /// <summary>
        /// Transforms to array of values.
        /// </summary>
        /// <returns>Array of orresponding values.</returns>
        internal double?[] ValuesToArray()
        {
            // The order A, B, C, D sets each channel's bit position in the control byte: A is bit
            // 0 and D is bit 3.
            return new []{ ValueA, ValueB, ValueC, ValueD };
        }

        /// <summary>
        /// Compares other object to this instance with <paramref name="epsilon"/> tolerance.
        /// Returns false if any of the 4 values differs more than this tolerance (two nulls are equal, a null never equals a value)
        /// </summary>
        /// <param name="otherSomeValues">Object to compare to.</param>
        /// <param name="epsilon">Epsilon used in comparison.</param>
        /// <returns>True when equal.</returns>
        internal bool IsApproximatelyEqual(DoliBinaryValues otherSomeValues, double epsilon = 1e-6)
        {
            if (otherSomeValues == null) throw new ArgumentNullException(nameof(otherSomeValues));

            if (!CompareValues(ValueA, otherSomeValues.ValueA, epsilon)) return false;
            if (!CompareValues(ValueB, otherSomeValues.ValueB, epsilon)) return false;
            if (!CompareValues(ValueC, otherSomeValues.ValueC, epsilon)) return false;
            if (!CompareValues(ValueD, otherSomeValues.ValueD, epsilon)) return false;

            return true;
        }

        private static bool CompareValues(double? first, double? second, double epsilon)
        {
            // Two nulls count as equal, and a null never equals a value, whatever the epsilon.
            if (first == null) return second == null;
            if (second == null) return false;
            // The test is inclusive: with the default epsilon of 1e-6, 1.0 and 1.000001 compare
            // equal.
            return Math.Abs(first.Value - second.Value) <= epsilon;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"[{GetType().Name}] Value0={ValueA} Value1={ValueB} Value2={ValueC} Value3={ValueD}";
        }
    }
}
