/*
 * Holds the channel count from a device information reply and turns it back into the same reply
 * text, so a count of 4 becomes "DORRIRO PULSEGEN 4 CHANNEL".
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenDeviceInfoMessage : IPulseGenSerializableMessage
    {
        /// <summary>
        /// The mapper routes any line starting with this prefix to FromResponse, so such a line
        /// that does not fit the pattern throws instead of being tried as a command.
        /// </summary>
        internal const string MessagePrefix = "DORRIRO PULSEGEN";

        /// <summary>
        /// Anchored at both ends, so trailing text fails the match. For example "DORRIRO PULSEGEN
        /// 4 CHANNEL" gives a ChannelCount of 4.
        /// </summary>
        private static readonly Regex ChannelRegex = new Regex("^DORRIRO PULSEGEN\\s+(\\d+)\\s+CHANNEL$");

        private PulseGenDeviceInfoMessage(int channelCount)
        {
            ChannelCount = channelCount;
        }

        public int ChannelCount { get; }

        internal static PulseGenDeviceInfoMessage FromResponse(string response)
        {
            var match = ChannelRegex.Match(response);
            if (!match.Success)
            {
                throw new ArgumentException("Response '" + response + "' does not match expected format.");
            }

            // The pattern only checks for digits, so a count too large for int, such as
            // 99999999999, fails here.
            if (!int.TryParse(match.Groups[1].Value, out var channelCount))
            {
                throw new ArgumentException("Response '" + response + "' contains an invalid channel count.");
            }

            return new PulseGenDeviceInfoMessage(channelCount);
        }

        [Pure]
        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return $"{MessagePrefix} {ChannelCount} CHANNEL";
        }
    }
}
