/*
 * Holds the hardware and software version numbers from a version reply such as "VER HW:2 SW:15"
 * and writes them back in that form.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenDeviceVersionMessage : IPulseGenSerializableMessage
    {
        /// <summary>
        /// The trailing space keeps the bare "VER" request from matching this prefix in the mapper,
        /// so only replies are routed to FromResponse.
        /// </summary>
        internal const string MessagePrefix = "VER ";

        /// <summary>
        /// Anchored at both ends, it requires digits after both HW: and SW: and allows any
        /// whitespace between the parts.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex("^VER\\s+HW:(\\d+)\\s+SW:(\\d+)$");

        private PulseGenDeviceVersionMessage(int hardwareVersion, int softwareVersion)
        {
            HardwareVersion = hardwareVersion;
            SoftwareVersion = softwareVersion;
        }

        public int HardwareVersion { get; }

        public int SoftwareVersion { get; }

        /// <summary>
        /// Throws ArgumentException when the text differs from the pattern or when a number exceeds
        /// the int range.
        /// </summary>
        internal static PulseGenDeviceVersionMessage FromResponse(string response)
        {
            var match = VersionRegex.Match(response);
            if (!match.Success)
            {
                throw new ArgumentException("Response '" + response + "' does not match expected format.");
            }

            if (!int.TryParse(match.Groups[1].Value, out var hardwareVersion))
            {
                throw new ArgumentException("Response '" + response + "' contains an invalid hardware version.");
            }

            if (!int.TryParse(match.Groups[2].Value, out var softwareVersion))
            {
                throw new ArgumentException("Response '" + response + "' contains an invalid software version.");
            }

            return new PulseGenDeviceVersionMessage(hardwareVersion, softwareVersion);
        }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            // Always writes single spaces, so a reply parsed with wider spacing is not reproduced
            // character for character.
            return $"{MessagePrefix}HW:{HardwareVersion} SW:{SoftwareVersion}";
        }
    }
}
