/*
 * Holds the text settings shared by text serializers: a required encoding, whether whitespace-only
 * messages are skipped (true by default) and the message delimiter (LineFeed by default). The last
 * two can be changed after construction. GetTextMessageDelimiterAsString turns the delimiter into
 * the string that TextMessageSerializer's writer appends and the datagram service is given.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Serializers
{
    public abstract class TextProtocolConfiguration : ProtocolConfiguration
	{
        public Encoding TextEncoding { get; }
        public bool IgnoreWhiteSpaceMessages { get; set; }
		public TextMessageDelimiter MessageDelimiter { get; set; }

        /// <summary>
        /// Passes false as the first ProtocolConfiguration argument, where binary configurations
        /// pass true.
        /// </summary>
        protected TextProtocolConfiguration(
            Encoding textEncoding,
			CommunicationResponseBehaviors responseBehaviors = CommunicationResponseBehaviors.None,
			bool ignoreWhiteSpaceMessages = true,
			TextMessageDelimiter defaultMessageDelimiter = TextMessageDelimiter.LineFeed)
            : base(false, responseBehaviors)
        {
            TextEncoding = textEncoding ?? throw new ArgumentNullException(nameof(textEncoding));
            IgnoreWhiteSpaceMessages = ignoreWhiteSpaceMessages;
			MessageDelimiter = defaultMessageDelimiter;
		}

		[Pure]
		public string GetTextMessageDelimiterAsString()
		{
			string textDelimiter;

			switch (MessageDelimiter)
			{
				case TextMessageDelimiter.LineFeed:
					textDelimiter = "\n";
					break;

				case TextMessageDelimiter.CarriageReturn:
					textDelimiter = "\r";
					break;

				case TextMessageDelimiter.CarriageReturnLineFeed:
					textDelimiter = "\r\n";
					break;

				// None gives an empty string, so nothing separates written messages.
				case TextMessageDelimiter.None:
					textDelimiter = "";
					break;

				case TextMessageDelimiter.ExclamationMark:
					textDelimiter = "!";
					break;

				default:
					// Raised when the property holds a value outside the five known delimiters,
					// such as a cast integer.
					throw new ArgumentOutOfRangeException("MessageDelimiter", MessageDelimiter, "Unknown delimiter.");
			}
			
			return textDelimiter;
		}
	}
}
