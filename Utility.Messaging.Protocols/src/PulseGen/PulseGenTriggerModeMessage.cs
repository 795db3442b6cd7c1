/*
 * Holds the trigger mode from a reply such as "GTF 0 <ok>" and writes it back in that form.
 */
using System;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.PulseGen
{
    public class PulseGenTriggerModeMessage : IPulseGenSerializableMessage
    {
        /// <summary>
        /// The trailing space keeps the bare "GTF" request out of the mapper's prefix check, so
        /// only replies reach FromResponse.
        /// </summary>
        internal const string MessagePrefix = "GTF ";

        private static readonly Regex TriggerModeRegex = new Regex("^GTF\\s+(\\d+)\\s+<ok>$");

        PulseGenTriggerModeMessage(PulseGenTriggerMode triggerMode)
        {
            TriggerMode = triggerMode;
        }

        public PulseGenTriggerMode TriggerMode { get; }

        internal static PulseGenTriggerModeMessage FromResponse(string response)
        {
            var match = TriggerModeRegex.Match(response);
            if (!match.Success)
            {
                throw new ArgumentException("Response '" + response + "' does not match expected format.");
            }

            if (!int.TryParse(match.Groups[1].Value, out var triggerMode))
            {
                throw new ArgumentException("Response '" + response + "' contains an invalid trigger mode.");
            }

            // The number is cast without a range check, so "GTF 5 <ok>" yields a value that names
            // no PulseGenTriggerMode member.
            return new PulseGenTriggerModeMessage((PulseGenTriggerMode)triggerMode);
        }

        string IPulseGenSerializableMessage.ToSerializedString()
        {
            return $"{MessagePrefix}{(int)TriggerMode} <ok>";
        }
    }
}
