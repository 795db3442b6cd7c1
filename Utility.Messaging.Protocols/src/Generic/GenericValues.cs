using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// This class stores a list of optional measured values that can be serialized to the
    /// textual protocol and compared with each other.
    /// </summary>
    public abstract class GenericValues
    {
        /// <summary>
        /// Gets the measured values.
        /// </summary>
        [NotNull]
        public List<double?> Values { get; } = new List<double?>();

        /// <summary>
        /// Serializes the data for the test instrument controller.
        /// </summary>
        /// <param name="config">Configuration of this protocol</param>
        [Pure]
        internal string ToSerializedString([NotNull] GenericTextConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // The prefix comes from the configuration, so the same values serialize differently
            // under another configuration.
            return config.ValuesToStringWithPrefix(Values);
        }

        /// <summary>
        /// Determines whether this instance and a specified object, which must also be a GenericValues object, have approximately
        /// the same value. "Approximately" means that both values are compared using given epsilon as a precision parameter.
        /// </summary>
        /// <param name="otherMeasuredValues">The values to compare to this instance.</param>
        /// <param name="epsilon">Maximal difference between two compared values</param>
        /// <returns>True if the value of the otherInstance parameter is approximately the same as this instance;
        /// otherwise, False.</returns>
        /// <exception cref="ArgumentNullException">If the otherMeasuredValues parameter is null or not a GenericValues object.</exception>
        internal bool IsApproximatelyEqual(GenericValues otherMeasuredValues, double epsilon = 1e-6)
        {
            if (otherMeasuredValues == null)
            {
                throw new ArgumentNullException(nameof(otherMeasuredValues));
            }

            // Lists of different length never compare equal, even when the shared prefix matches.
            if (Values.Count != otherMeasuredValues.Values.Count)
            {
                return false;
            }

            for (int index = 0; index < Values.Count; index++)
            {
                if (!CompareValues(Values[index], otherMeasuredValues.Values[index], epsilon))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the values with given precision, while both can be null.
        /// </summary>
        /// <param name="first">First number or null</param>
        /// <param name="second">Second number or null</param>
        /// <param name="epsilon">Precision - maximal difference allowed</param>
        /// <returns>True when the values are either both null or equal within the specified precision.</returns>
        private static bool CompareValues(double? first, double? second, double epsilon)
        {
            if (!first.HasValue)
            {
                return !second.HasValue;
            }
            if (!second.HasValue)
            {
                return false;
            }
            return Math.Abs(first.Value - second.Value) <= epsilon;
        }

        /// <summary>
        /// Returns String representation of this object.
        /// </summary>
        /// <returns>String containing object information.</returns>
        public override string ToString()
        {
            return $"[{GetType().Name}] ValueCount={Values.Count}";
        }
    }
}
