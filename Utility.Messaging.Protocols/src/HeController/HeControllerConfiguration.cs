using System;
using System.Text;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// The class holds all configuration that can affect serialization and deserialization of messages
    /// of the HE Controller protocol.
    /// </summary>
    public class HeControllerConfiguration : TextProtocolConfiguration
    {
        /// <summary>
        /// Values on the wire are sent in [mm * 10].
        /// </summary>
        private const int ValueMultiplier = 10;

        /// <summary>
        /// Number of characters a value occupies on the wire.
        /// </summary>
        private const int StringNumberOfDigit = 5;

        /// <summary>
        /// Positive numbers are zero-padded to five digits, e.g. 123 becomes "00123".
        /// </summary>
        private static readonly string PositiveNumberFormat = $"D{StringNumberOfDigit}";
        /// <summary>
        /// Negative numbers get one digit fewer because the minus sign takes the fifth position,
        /// e.g. -12 becomes "-0012".
        /// </summary>
        private static readonly string NegativeNumberFormat = $"D{StringNumberOfDigit - 1}";

        /// <summary>
        /// Constructs the class initialized to default settings.
        /// </summary>
        public HeControllerConfiguration() : base(
            Encoding.ASCII,
            CommunicationResponseBehaviors.WaitForCommandReply,
            true,
            TextMessageDelimiter.LineFeed)
        {
        }

        /// <summary>
        /// Resolver for message types - maps the .NET classes to their networking protocol representation
        /// and vice versa.
        /// </summary>
        public override IReadOnlyMessageTypeResolver MessageResolver => HeControllerMessageMapper.CreateMessageResolver();

        /// <summary>
        /// Selects the number format so that the result always has the same length, including the sign.
        /// </summary>
        private static string GetNumberFormat(int number)
        {
            if (number < 0)
            {
                return NegativeNumberFormat;
            }
            return PositiveNumberFormat;
        }

        /// <summary>
        /// Converts a value in millimeters into its fixed-length representation on the wire.
        /// </summary>
        /// <param name="value">Value in millimeters</param>
        /// <exception cref="ArgumentOutOfRangeException">When the value does not fit the format</exception>
        [JetBrains.Annotations.Pure]
        internal static string ValueToString(double value)
        {
            // Scales millimeters to tenths and rounds to the nearest integer with the default
            // banker's rounding, so 1.25 mm becomes 12, not 13; the representable range is -999.9
            // to 9999.9 mm.
            int number = (int)Math.Round(value * ValueMultiplier);
            string numberString = number.ToString(GetNumberFormat(number));

            // Values too large for five characters, such as 10000 mm (100000 tenths), are rejected
            // rather than truncated.
            if (numberString.Length > StringNumberOfDigit)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Number cannot be represented by the HE protocol format.");
            }
            if (numberString.Length < StringNumberOfDigit)
            {
                throw new InvalidOperationException("The formatted number is shorter than expected.");
            }

            return numberString;
        }

        /// <summary>
        /// Converts a fixed-length value received on the wire into millimeters.
        /// </summary>
        /// <param name="str">Value as received</param>
        /// <exception cref="ArgumentNullException">When the string is null</exception>
        /// <exception cref="FormatException">When the string has an unexpected length or cannot be parsed</exception>
        [JetBrains.Annotations.Pure]
        internal static double StringToValue(string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }

            if (str.Length != StringNumberOfDigit)
            {
                throw new FormatException($"{StringNumberOfDigit} characters are expected.");
            }

            // Dividing by ten restores millimeters, e.g. "00123" becomes 12.3.
            return SimpleNumberFormatter.StringToDouble(str) / ValueMultiplier;
        }
    }
}
