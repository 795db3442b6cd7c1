/*
 * Represents the device's version reply, which holds hardware and software version numbers. It is
 * parsed from a line such as "VER HW:3 SW:12" and written back in that same form.
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Utility.Messaging.Common;

namespace Utility.Messaging.Protocols.DorriRoDevices
{
    /// <summary>Message received when reading data from the DorriRo device of type 'VersionMessage'</summary>
    public class DorriRoVersionMessage : IXSightMessage
    {
        /// <summary>
        /// The trailing space keeps the reply prefix from matching the bare "VER" request, which
        /// the reply factory would otherwise claim.
        /// </summary>
        internal const string MessagePrefix = "VER ";
        /// <summary>
        /// Runs of whitespace are allowed between fields, and the anchors require the whole line to
        /// match. Only unsigned digits are accepted.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"^VER\s+HW:(?<hw>\d+)\s+SW:(?<sw>\d+)$");

        private DorriRoVersionMessage(int hardwareVersion, int softwareVersion)
        {
            HardwareVersion = hardwareVersion;
            SoftwareVersion = softwareVersion;
        }

        /// <summary>Hardware version</summary>
        public int HardwareVersion { get; }

        /// <summary>Software version</summary>
        public int SoftwareVersion { get; }

        /// <inheritdoc />
        public override string ToString() => $"Hardware version: {HardwareVersion},\n" + $"Software version: {SoftwareVersion}.";

        internal static DorriRoVersionMessage FromResponse(string response)
        {
            var versionMatch = VersionRegex.Match(response);
            if (!versionMatch.Success)
            {
                throw new System.ArgumentException($"Response '{response}' does not match expected format.");
            }

            // The regex guarantees digits, so decoding fails only on overflow; for example,
            // "99999999999" exceeds int and throws a Nok CommunicationException.
            var hardwareVersion = DorriRoIntCodec.Decode(versionMatch.Groups["hw"].Value);
            var softwareVersion = DorriRoIntCodec.Decode(versionMatch.Groups["sw"].Value);
            return new DorriRoVersionMessage(hardwareVersion, softwareVersion);
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // Always writes single spaces, so "VER  HW:3   SW:12" is written back as "VER HW:3
            // SW:12".
            return $"{MessagePrefix}HW:{HardwareVersion} SW:{SoftwareVersion}";
        }
    }
}
