/*
 * Holds the output mode from a reply such as "GDM 1 <ok>" and writes it back in that form.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenOutputModeMessage : IPulseGenSerializableMessage
    {
        /// <summary>
        /// The trailing space separates replies from the bare "GDM" request when the mapper checks
        /// prefixes.
        /// </summary>
        internal const string MessagePrefix = "GDM ";

        private static readonly Regex OutputModeRegex = new Regex("^GDM\\s+(\\d+)\\s+<ok>$");

        PulseGenOutputModeMessage(PulseGenOutputMode outputMode)
        {
            OutputMode = outputMode;
        }

        public PulseGenOutputMode OutputMode { get; }

        internal static PulseGenOutputModeMessage FromResponse(string response)
        {
            var match = OutputModeRegex.Match(response);
            if (!match.Success)
            {
                throw new ArgumentException("Response '" + response + "' does not match expected format.");
            }

            if (!int.TryParse(match.Groups[1].Value, out var outputMode))
            {
                throw new ArgumentException("Response '" + response + "' contains an invalid output mode.");
            }

            // The number is cast without a range check, so "GDM 7 <ok>" yields a value that names
            // no PulseGenOutputMode member.
            return new PulseGenOutputModeMessage((PulseGenOutputMode)outputMode);
        }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return $"{MessagePrefix}{(int)OutputMode} <ok>";
        }
    }
}
