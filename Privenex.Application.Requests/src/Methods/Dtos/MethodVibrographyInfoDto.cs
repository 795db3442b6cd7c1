/*
 * Vibrography data. The info type is immutable and holds a minimum window size and a detectable
 * frequency range. The options type is mutable and holds the history length, an optional window
 * size and a DC bin skip count.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodVibrographyInfoDto
    {
        public MethodVibrographyInfoDto(
            int minWindowSizeSamples,
            Range2D detectableFrequenciesHz)
        {
            MinWindowSizeSamples = minWindowSizeSamples;
            DetectableFrequenciesHz = detectableFrequenciesHz;
        }

        public int MinWindowSizeSamples { get; }
        public Range2D DetectableFrequenciesHz { get; }
    }

    public class MethodVibrographyOptionsDto
    {
        public double FrequencyHistoryLengthSeconds { get; set; }
        /// <summary>
        /// Nullable, so a window size can be left unset.
        /// </summary>
        public int? WindowSizeSamples { get; set; }
        public int DcBinSkipCount { get; set; }
    }
}
