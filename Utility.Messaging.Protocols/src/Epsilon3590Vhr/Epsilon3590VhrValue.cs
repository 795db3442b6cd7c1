using System;
using System.Globalization;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.Epsilon3590Vhr
{
    /// <summary>
    /// Represents an immediate value - the server of this device cannot stream the data, yet.
    /// </summary>
    public class Epsilon3590VhrValue
    {
        /// <summary>
        /// Immediate value.
        /// </summary>
        public double Value { get; set; }

        #region Serialization methods

        /// <summary>
        /// Represents current value as string.
        /// </summary>
        [Pure]
        internal string ToSerializedString()
        {
            // Invariant culture keeps a dot as the decimal separator whatever the local settings,
            // e.g. 1.5 is sent as "1.5".
            return string.Format(CultureInfo.InvariantCulture, "{0}", Value);
        }

        /// <summary>
        /// Constructs the message element by its serialized string representation.
        /// </summary>
        /// <param name="messageString">String containing the immediate value</param>
        /// <exception cref="ArgumentNullException">When the argument is null</exception>
        /// <exception cref="FormatException">When the string is unparsable.</exception>
        internal static Epsilon3590VhrValue CreateFromMessageString(string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            var valueInstance = new Epsilon3590VhrValue();

            // The first number in the text is taken and anything around it, such as units or sign
            // padding, is ignored; a string with no digits gives an empty match that the number
            // parser must reject.
            var match = DoubleRegex.Match(messageString);
            var stringValue = match.Value;
            valueInstance.Value = SimpleNumberFormatter.StringToDouble(stringValue);

            return valueInstance;
        }

        /// <summary>
        /// Compares this instance with another instance.
        /// </summary>
        /// <param name="otherValue">Value to compare to</param>
        /// <param name="epsilon">Maximal difference between two compared values</param>
        /// <returns><c>TRUE</c> when the values are equal</returns>
        internal bool IsApproximatelyEqual(Epsilon3590VhrValue otherValue, double epsilon = 1e-06)
        {
            if (otherValue == null)
            {
                throw new ArgumentNullException(nameof(otherValue));
            }

            return Math.Abs(Value - otherValue.Value) <= epsilon;
        }

        #endregion

        /// <summary>
        /// Returns String representation of this object.
        /// </summary>
        /// <returns>String containing object information.</returns>
        public override string ToString()
        {
            return $"[{GetType().Name}] Value={Value}";
        }

        #region Private fields

        /// <summary>
        /// Matches a decimal number in the received string.
        /// </summary>
        private static readonly Regex DoubleRegex = new Regex(@"-?\d+(?:\.\d+)?");

        #endregion
    }
}
