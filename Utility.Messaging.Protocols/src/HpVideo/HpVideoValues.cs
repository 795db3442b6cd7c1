using System;
using System.Globalization;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Utilities;
using Utils.Logger;

namespace Utility.Messaging.Protocols.HpVideo
{
    /// <summary>
    /// Class that can encode and decode received or transfered values containing the extension, strain, etc.
    /// </summary>
    public class HpVideoValues
    {
        #region Message construction and parsing

        // Why isn't there just sent fixed number of values in some order?
        // The client presumably sends one or more groups of data, every group consisting of one character
        // that specifies variable name and one numeric variable.
        // The software has a check box that defines if the variable has to be included into output. For example,
        // one may check extension but uncheck transverse strain, the output will then contain only extension.
        // Since the variables might appear in any order, each variable name is specified.
        // Variable name is defined as:
        // L(extension), Q(transversal strain), A(second extension), B(second transversal strain).

        // This could be implemented differently, as tagged values, but required network protocol is specified by the MTS
        // and they expect some format. Not being able to change it, we must synchronize our implementation.

        /// <summary>
        /// Character that marks end of a message received from the test instrument extensometer. \n is used.
        /// </summary>
        private const char MessageDelimiter = '\n';

        /// <summary>
        /// Generated messages can use -999.0 to indicate a non-defined value.
        /// This is sent from the network client to the HpVideo extensometer.
        /// </summary>
        private const double NonDefinedValue = -999.0;

        /// <summary>
        /// The highest specifiable value in the protocol.
        /// </summary>
        private const double ValueMaxInclusive = 9999.99999;

        /// <summary>
        /// Values that are not defined or out of range are converted into this string.
        /// This is sent to the client.
        /// </summary>
        private const string NonDefinedValueString = "-999.00000";

        /// <summary>
        /// HpVideo uses messages with value, each consisting of character and number.
        /// </summary>
        private const int MessagePartLength = 11;

        /// <summary>
        /// Extension in millimeters.
        /// </summary>
        [CanBeNull]
        public double? ExtensionMm { get; set; }

        /// <summary>
        /// Transversal strain in millimeters.
        /// </summary>
        [CanBeNull]
        public double? TransversalStrain { get; set; }

        /// <summary>
        /// Second extension in millimeters.
        /// </summary>
        [CanBeNull]
        public double? SecondExtensionMm { get; set; }

        /// <summary>
        /// Second transversal strain in millimeters.
        /// </summary>
        [CanBeNull]
        public double? SecondTransversalStrain { get; set; }

        /// <summary>
        /// Returns the values as a string, specifically the format expected by the test instrument.
        /// Only flagged values are included in the resulting message.
        /// The result is ended by a \n character.
        /// </summary>
        /// <param name="flags">Specifies which values will be written, others values present in this object will be ignored.</param>
        /// <param name="logger">Log - may be null</param>
        /// <returns>String representation in the required format for the network client.</returns>
        [Pure]
        internal string ToMessageString(HpVideoOutputFlags flags, ILogger logger)
        {
            // Fields are appended in a fixed order of L, Q, A, B regardless of flag order, so a
            // receiver that keys on the prefix character accepts any subset, while positional
            // parsing would not.
            StringBuilder messageStringBuilder = new StringBuilder();

            // HasFlag is true for a combined flag only when every bit is set, so a flag value made
            // of several bits emits each matching field once.
            if (flags.HasFlag(HpVideoOutputFlags.ExtensionMm))
            {
                messageStringBuilder.Append((char)HpVideoValueName.ExtensionMm);
                messageStringBuilder.Append(GetValueFromString(ExtensionMm, logger));
            }
            if (flags.HasFlag(HpVideoOutputFlags.TransversalStrain))
            {
                messageStringBuilder.Append((char)HpVideoValueName.TransversalStrain);
                messageStringBuilder.Append(GetValueFromString(TransversalStrain, logger));
            }
            if (flags.HasFlag(HpVideoOutputFlags.SecondExtensionMm))
            {
                messageStringBuilder.Append((char)HpVideoValueName.SecondExtensionMm);
                messageStringBuilder.Append(GetValueFromString(SecondExtensionMm, logger));
            }
            if (flags.HasFlag(HpVideoOutputFlags.SecondTransversalStrain))
            {
                messageStringBuilder.Append((char)HpVideoValueName.SecondTransversalStrain);
                messageStringBuilder.Append(GetValueFromString(SecondTransversalStrain, logger));
            }

            // The delimiter is always appended, so an empty flag set still yields a one-character
            // message holding just the line feed.
            messageStringBuilder.Append(MessageDelimiter);

            return messageStringBuilder.ToString();
        }

        /// <summary>
        /// Constructs the values by their on-wire string representation.
        /// </summary>
        /// <param name="messageString">Data as a string (eg. "A+001.00000B-005.00000")</param>
        /// <returns>Constructed value</returns>
        /// <exception cref="FormatException">When string cannot be parsed</exception>
        internal static HpVideoValues CreateFromMessageString(string messageString)
        {
            if (messageString == null)
            {
                throw new ArgumentNullException(nameof(messageString));
            }

            HpVideoValues values = new HpVideoValues();
            bool valueReceived = false;

            // The bound stops before a trailing fragment shorter than one part, so a trailing
            // delimiter or a partial group is silently ignored; with "A+001.00000B-005.00000" (22
            // chars) the loop runs for index 0 and 11.
            for (int index = 0; index < messageString.Length - MessagePartLength + 1; index += MessagePartLength)
            {
                string messagePart = messageString.Substring(index, MessagePartLength);
                char character = messagePart[0];
                // The ten characters after the prefix are parsed as the number; values at or below
                // the undefined marker or above the maximum come back as null rather than failing.
                double? value = ParseStringToValue(messagePart.Substring(1, messagePart.Length - 1));

                // A repeated prefix overwrites the earlier value, so the last occurrence of a
                // letter wins.
                switch ((HpVideoValueName)character)
                {
                    case HpVideoValueName.ExtensionMm:
                        values.ExtensionMm = value;
                        break;
                    case HpVideoValueName.TransversalStrain:
                        values.TransversalStrain = value;
                        break;
                    case HpVideoValueName.SecondExtensionMm:
                        values.SecondExtensionMm = value;
                        break;
                    case HpVideoValueName.SecondTransversalStrain:
                        values.SecondTransversalStrain = value;
                        break;
                    default:
                        throw new FormatException($"Prefix character '{character}' is not supported.");
                }

                // Set even when the parsed value is null, so a message carrying only undefined
                // markers still counts as populated.
                valueReceived = true;
            }

            if (valueReceived)
            {
                return values;
            }

            // Reached for empty input or anything shorter than one eleven-character part.
            throw new FormatException("Received message is too short, no fields were populated.");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Parses double value and returns its equivalent String representation.
        /// </summary>
        /// <param name="number">Double value or null</param>
        /// <param name="logger">Log - may be null</param>
        /// <returns>String representation</returns>
        /// <remarks>Values out of range are replaced by the non-defined value indicator.</remarks>
        [Pure]
        private static string GetValueFromString([CanBeNull] double? number, [CanBeNull] ILogger logger)
        {
            if (!number.HasValue)
            {
                return NonDefinedValueString;
            }

            // The lower bound is exclusive, so -999.0 itself is emitted as the undefined string
            // and never as a number; NaN fails both comparisons and also becomes undefined.
            if (NonDefinedValue < number.Value && number.Value <= ValueMaxInclusive)
            {
                // Explicitly use invariant culture, because the Controller requires a specific format.
                return string.Format(CultureInfo.InvariantCulture, "{0,10:###0.00000;-##0.00000}", number.Value);
            }

            logger?.Warn($"Value '{number}' is outside of valid output range.");
            return NonDefinedValueString;
        }

        /// <summary>
        /// Parses double value.
        /// </summary>
        /// <param name="numberString">Number as string</param>
        /// <returns>Double value or null</returns>
        /// <exception cref="FormatException">When the number cannot be parsed</exception>
        [Pure]
        private static double? ParseStringToValue(string numberString)
        {
            if (numberString == null)
            {
                throw new ArgumentNullException(nameof(numberString));
            }

            double number = SimpleNumberFormatter.StringToDouble(numberString);
            // Uses the same exclusive lower bound as output, so a received -999.00000 decodes to
            // null and round-trips as undefined.
            if (NonDefinedValue < number && number <= ValueMaxInclusive)
            {
                return number;
            }

            return null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Determines whether this instance and a specified object, which must also be a HpVideoValues object, have approximately
        /// the same value. "Approximately" means that both values are compared using given epsilon as a precision parameter.
        /// </summary>
        /// <param name="otherValues">The values to compare to this instance.</param>
        /// <param name="epsilon">Maximal difference between two compared values</param>
        /// <returns>True if the value of the otherInstance parameter is approximately the same as this instance;
        /// otherwise, False.</returns>
        /// <exception cref="ArgumentNullException">If the otherValues parameter is null or not a HpVideoValues object.</exception>
        internal bool IsApproximatelyEqual(HpVideoValues otherValues, double epsilon = 1e-6)
        {
            if (otherValues == null)
            {
                throw new ArgumentNullException(nameof(otherValues));
            }

            // Two nulls compare equal and a null against a number does not, so an undefined field
            // only matches another undefined field.
            if (!CompareValues(ExtensionMm, otherValues.ExtensionMm, epsilon)) return false;
            if (!CompareValues(TransversalStrain, otherValues.TransversalStrain, epsilon)) return false;
            if (!CompareValues(SecondExtensionMm, otherValues.SecondExtensionMm, epsilon)) return false;
            if (!CompareValues(SecondTransversalStrain, otherValues.SecondTransversalStrain, epsilon)) return false;

            return true;
        }

        /// <summary>
        /// Returns String representation of this object.
        /// </summary>
        /// <returns>String containing object information.</returns>
        public override string ToString()
        {
            return $"[{GetType().Name}] {nameof(ExtensionMm)}={ExtensionMm} {nameof(TransversalStrain)}={TransversalStrain} " +
                $"{nameof(SecondExtensionMm)}={SecondExtensionMm} {nameof(SecondTransversalStrain)}={SecondTransversalStrain}";
        }

        #endregion

        #region Private static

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
            // The inclusive comparison means a difference exactly equal to epsilon still counts as
            // equal.
            return Math.Abs(first.Value - second.Value) <= epsilon;
        }

        #endregion
    }
}
