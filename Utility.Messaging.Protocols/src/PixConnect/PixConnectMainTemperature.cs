/*
 * Main temperature message of the PixConnect protocol, sent as !T= followed by the value with one
 * decimal and the °C suffix. Parsing ignores the prefix and suffix and takes the first number
 * found in the line. IsApproximatelyEqual compares two readings within an absolute tolerance.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.PixConnect
{
    public class PixConnectMainTemperature
    {
        /// <summary>
        /// Matches an optional minus, digits and an optional dot-separated fraction; exponents and
        /// comma decimals are not matched.
        /// </summary>
        private static readonly Regex DoubleRegex = new Regex(@"-?\d+(?:\.\d+)?");

        internal const string MessagePrefix = "!T=";

        private const string MessageSuffix = "°C";

        public double TemperatureCelsius { get; set; }

        [Pure]
        internal string ToSerializedString()
        {
            var result = new StringBuilder();
            result.Append(MessagePrefix);

            // Example: 23.4 gives "!T=23.4°C" and -3.5 gives "!T=-03.5°C", since the format pads
            // the value to two integer digits.
            var tempString = GetStringFromValue(TemperatureCelsius);
            result.Append(tempString);

            result.Append(MessageSuffix);

            return result.ToString();
        }

        internal static PixConnectMainTemperature CreateFromMessageString([NotNull] string messageString)
        {
            if (messageString == null) throw new ArgumentNullException(nameof(messageString));

            var result = new PixConnectMainTemperature();
            // Only the first match is used, e.g. "!T=23.4°C" yields "23.4". With no match, the
            // empty string is handed to the parser.
            var doubleString = DoubleRegex.Match(messageString).Value;
            result.TemperatureCelsius = ParseStringToValue(doubleString);
            return result;
        }

        [Pure]
        private static string GetStringFromValue(double number)
        {
            // The invariant culture keeps the dot as the decimal separator whatever the machine's
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "{0:00.0}", number);
        }

        /// <summary>
        /// Parse-Methode für double - Zahlen.
        /// </summary>
        /// <param name="numberString">Der Text, der als Zahl interpretiert werden soll, als String.</param>
        /// <returns>Den Text als double-Wert.</returns>
        [Pure]
        private static double ParseStringToValue(string numberString)
        {
            if (numberString == null) throw new ArgumentNullException(nameof(numberString));

            return SimpleNumberFormatter.StringToDouble(numberString);
        }

        internal bool IsApproximatelyEqual([NotNull] PixConnectMainTemperature otherValue, double epsilon = 0.000001)
        {
            if (otherValue == null) throw new ArgumentNullException(nameof(otherValue));

            // The default epsilon is 1e-6, and the bound is inclusive.
            return Math.Abs(TemperatureCelsius - otherValue.TemperatureCelsius) <= epsilon;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}] " +
                   $"TemperatureCelsius={TemperatureCelsius}";
        }
    }
}
