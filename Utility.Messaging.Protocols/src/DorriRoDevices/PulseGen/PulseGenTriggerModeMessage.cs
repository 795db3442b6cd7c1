/*
 * Represents the reply to the trigger-mode query, "GTF <mode> <ok>". It holds the mode as a
 * PulseGenTriggerMode and writes it back with single spaces.
 */
using Utility.Messaging.Protocols.PulseGen;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Message received when reading trigger mode from the DorriRo device of type 'PulseGen'.</summary>
    public class PulseGenTriggerModeMessage : IXSightMessage
    {
        internal const string MessagePrefix = "GTF ";
        /// <summary>
        /// The &lt;ok&gt; status is part of the reply. ParseStatusData rejects "GTF 1 &lt;ok&gt;"
        /// because that parameter is not a bare status word, so the line remains for reply parsing.
        /// </summary>
        private static readonly Regex TriggerModeRegex = new Regex(@"^GTF\s+(?<triggerMode>\d+)\s+<ok>$");

        private PulseGenTriggerModeMessage(PulseGenTriggerMode triggerMode)
        {
            TriggerMode = triggerMode;
        }

        /// <summary>Trigger mode value</summary>
        public PulseGenTriggerMode TriggerMode { get; }

        internal static PulseGenTriggerModeMessage FromResponse(string response)
        {
            var triggerModeMatch = TriggerModeRegex.Match(response);
            if (!triggerModeMatch.Success)
            {
                throw new System.ArgumentException($"Response '{response}' does not match expected format.");
            }

            var triggerModeNumber = DorriRoIntCodec.Decode(triggerModeMatch.Groups["triggerMode"].Value);
            // The number is cast without a membership check, so a value with no named member is
            // kept as that number. For example, "GTF 9 <ok>" gives TriggerMode 9.
            var triggerMode = (PulseGenTriggerMode)triggerModeNumber;
            return new PulseGenTriggerModeMessage(triggerMode);
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // For example, mode 1 is written as "GTF 1 <ok>".
            return $"{MessagePrefix}{(int)TriggerMode} <ok>";
        }
    }
}
