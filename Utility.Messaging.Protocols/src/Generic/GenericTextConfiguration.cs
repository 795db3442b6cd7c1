using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Resolvers;
using Utility.Messaging.Serializers;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// The class holds all configuration that can affect serialization and deserialization of messages,
    /// including serial or network port default values.
    /// </summary>
    public class GenericTextConfiguration : TextProtocolConfiguration
    {
        /// <summary>
        /// Constructs the class initialized to default settings.
        /// </summary>
        public GenericTextConfiguration(TextMessageDelimiter messageDelimiter)
            : base(new UTF8Encoding(), CommunicationResponseBehaviors.None, true, messageDelimiter)
        {
        }

        /// <summary>
        /// Constructs the class initialized to particular settings. Intended for cloning.
        /// </summary>
        /// <param name="textEncoding">Encoding to use, cannot be null</param>
        /// <param name="behaviors">Switch that changes how the communication channel behaves in certain cases.</param>
        /// <param name="messageDelimiter">Delimiter used in the streaming communication.</param>
        /// <exception cref="ArgumentNullException">when given encoding is null</exception>
        protected GenericTextConfiguration(
            Encoding textEncoding,
            TextMessageDelimiter messageDelimiter,
            CommunicationResponseBehaviors behaviors
        ) : base(textEncoding, behaviors, true, messageDelimiter)
        {
            if (textEncoding == null)
            {
                throw new ArgumentNullException(nameof(textEncoding));
            }
        }

        /// <summary>
        /// Delimits values in the textual protocol message.
        /// </summary>
        [CanBeNull]
        public string ValueDelimiter { get; set; } = "|";

        /// <summary>
        /// String that represents a value that is not available on the sender side.
        /// </summary>
        [NotNull]
        public string UndefinedValue { get; set; } = string.Empty;

        /// <summary>
        /// Switches decimal point format between comma (client side locale) and dot (instrument controller locale).
        /// </summary>
        public bool DecimalPoint { get; set; } = true;

        /// <summary>
        /// Prefix before the message.
        /// </summary>
        [CanBeNull]
        public string MessagePrefix { get; set; } = "";

        /// <summary>
        /// Specifies how many digits the communication members use to send and receive values.
        /// </summary>
        public int OutputNumberLength { get; set; }

        /// <summary>
        /// Resolver for message types - maps the .NET classes to their networking protocol representation
        /// and vice versa. It is used to detect received message type and to select appropriate mapper and serializer.
        /// It is also used to determine correct message type when sending the message.
        /// </summary>
        public override IReadOnlyMessageTypeResolver MessageResolver { get; } = GenericTextMessageMapper.CreateMessageResolver();

        /// <summary>
        /// Wraps the values into a message with the specified prefix while using the value delimiters.
        /// </summary>
        /// <param name="values">Measured values</param>
        /// <returns>String ready to be sent to the test instrument.</returns>
        [Pure]
        internal string ValuesToStringWithPrefix(IEnumerable<double?> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // Null values become the undefined string, so with the default empty string an
            // undefined value leaves two adjacent delimiters.
            return MessagePrefix + string.Join(ValueDelimiter, values.Select(ValueToString));
        }

        /// <summary>
        /// Unwraps the received message into a collection, numeric values are represented with NULL.
        /// </summary>
        /// <param name="inputValuesString">Message received from the test instrument</param>
        /// <returns>Enumerable collection of values or <c>NULL</c> when cannot parse.</returns>
        /// <exception cref="ArgumentNullException"> If the inputValuesString parameter is null.</exception>
        [Pure]
        internal IEnumerable<double?> StringWithPrefixToValues(string inputValuesString)
        {
            if (inputValuesString == null)
            {
                throw new ArgumentNullException(nameof(inputValuesString));
            }

            // A message without the configured prefix yields null instead of throwing, letting the
            // caller try other interpretations; an empty prefix matches every message.
            if (!inputValuesString.StartsWith(MessagePrefix))
            {
                return null;
            }

            // StringSplitOptions.None keeps empty fields so their positions are preserved; with
            // the default empty undefined string an empty field maps back to null.
            return inputValuesString.Substring(MessagePrefix.Length)
                .Split(new[] { ValueDelimiter }, StringSplitOptions.None)
                .Select(StringToValue);
        }

        /// <summary>
        /// Converts a number into its string representation the test instrument understands. The number length is fixed.
        /// </summary>
        /// <param name="value">Number to convert</param>
        /// <returns>String representation that can be sent to the test instrument</returns>
        [Pure]
        internal string ValueToString(double? value)
        {
            if (!value.HasValue)
            {
                return UndefinedValue;
            }
            return SimpleNumberFormatter.NumberToString(value.Value, DecimalPoint, OutputNumberLength);
        }

        /// <summary>
        /// Converts a number that the test instrument sends, which has a fixed number of digits.
        /// </summary>
        /// <param name="valueString">Current value as configured</param>
        /// <returns>Number parsed</returns>
        /// <exception cref="ArgumentNullException">When the string is null</exception>
        /// <exception cref="FormatException">When given string cannot be parsed into a number</exception>
        [Pure]
        internal double? StringToValue(string valueString)
        {
            if (valueString == null)
            {
                throw new ArgumentNullException(nameof(valueString));
            }

            // Checked before parsing so the undefined marker is never handed to the number parser.
            if (valueString == UndefinedValue)
            {
                return null;
            }
            return SimpleNumberFormatter.StringToDouble(valueString);
        }
    }
}
