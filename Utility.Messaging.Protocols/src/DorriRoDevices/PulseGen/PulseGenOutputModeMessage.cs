/*
 * Represents the reply to the output-mode query, "GDM <mode> <ok>". It holds the mode as a
 * PulseGenOutputMode and writes it back with single spaces.
 */
using Utility.Messaging.Protocols.PulseGen;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Utility.Messaging.Protocols.DorriRoDevices.PulseGen
{
    /// <summary>Message received when reading output mode from the DorriRo device of type 'PulseGen'.</summary>
    public class PulseGenOutputModeMessage : IXSightMessage
    {
        internal const string MessagePrefix = "GDM ";
        /// <summary>
        /// The &lt;ok&gt; status is part of the reply. ParseStatusData rejects "GDM 1 &lt;ok&gt;"
        /// because that parameter is not a bare status word, so the line remains for reply parsing.
        /// </summary>
        private static readonly Regex OutputModeRegex = new Regex(@"^GDM\s+(?<outputMode>\d+)\s+<ok>$");

        private PulseGenOutputModeMessage(PulseGenOutputMode outputMode)
        {
            OutputMode = outputMode;
        }

        /// <summary>Output mode value</summary>
        public PulseGenOutputMode OutputMode { get; }

        internal static PulseGenOutputModeMessage FromResponse(string response)
        {
            var outputModeMatch = OutputModeRegex.Match(response);
            if (!outputModeMatch.Success)
            {
                throw new System.ArgumentException($"Response '{response}' does not match expected format.");
            }

            var outputModeNumber = DorriRoIntCodec.Decode(outputModeMatch.Groups["outputMode"].Value);
            // The number is cast without a membership check, so a value with no named member is
            // kept as that number. For example, "GDM 9 <ok>" gives OutputMode 9.
            var outputMode = (PulseGenOutputMode)outputModeNumber;
            return new PulseGenOutputModeMessage(outputMode);
        }

        /// <inheritdoc />
        [Pure]
        string IXSightMessage.ToSerializedString()
        {
            // For example, mode 2 is written as "GDM 2 <ok>".
            return $"{MessagePrefix}{(int)OutputMode} <ok>";
        }
    }
}
