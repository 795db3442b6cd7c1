/*
 * Represents the device-info reply, which reports how many channels the pulse generator has. It is
 * parsed from a line such as "DORRIRO PULSEGEN 4 CHANNEL" and written back in that form.
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Message received when reading data from the DorriRo device of type 'PulseGen'</summary>
    public class PulseGenDeviceInfoMessage : IXSightMessage
    {
        /// <summary>
        /// The reply factory matches this prefix with StartsWith. Any line beginning this way
        /// reaches FromResponse, and a malformed one throws there instead of falling through to
        /// other parsers.
        /// </summary>
        internal const string MessagePrefix = "DORRIRO PULSEGEN";
        /// <summary>
        /// Whitespace runs of any length are accepted between words, but the whole line must match
        /// and the count must be unsigned digits.
        /// </summary>
        private static readonly Regex ChannelRegex = new Regex(@"^DORRIRO PULSEGEN\s+(?<channelCount>\d+)\s+CHANNEL$");

        private PulseGenDeviceInfoMessage(int channelCount)
        {
            ChannelCount = channelCount;
        }

        /// <summary>Count of channels</summary>
        public int ChannelCount { get; }

        internal static PulseGenDeviceInfoMessage FromResponse(string response)
        {
            var channelMatch = ChannelRegex.Match(response);
            if (!channelMatch.Success)
            {
                throw new System.ArgumentException($"Response '{response}' does not match expected format.");
            }

            // The regex guarantees digits, so decoding fails only when the count overflows int.
            var channelCount = DorriRoIntCodec.Decode(channelMatch.Groups["channelCount"].Value);
            return new PulseGenDeviceInfoMessage(channelCount);
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // Serializes with single spaces, e.g. 4 channels gives "DORRIRO PULSEGEN 4 CHANNEL".
            return $"{MessagePrefix} {ChannelCount} CHANNEL";
        }
    }
}
