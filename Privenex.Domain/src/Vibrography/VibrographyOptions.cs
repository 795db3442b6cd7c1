/*
 * Immutable options for vibrography: how many seconds of frequency history to keep, an optional
 * window size in samples, and how many DC bins to skip. CreateWithDefaults gives 1 second, no
 * window size and 2 bins.
 */
namespace Privenex.Domain.Vibrography
{
    using System.Runtime.Serialization;

    [DataContract(Name = "VibrographyOptions", Namespace = "")]
    public class VibrographyOptions
    {
        private const double DefaultFrequencyHistoryLengthSeconds = 1;

        /// <summary>
        /// Internal, so other code in this assembly can use the same default of 2.
        /// </summary>
        internal const int DefaultDcBinSkipCount = 2;

        public VibrographyOptions(double frequencyHistoryLengthSeconds, int? windowSizeSamples, int dcBinSkipCount)
        {
            this.FrequencyHistoryLengthSeconds = frequencyHistoryLengthSeconds;
            this.WindowSizeSamples = windowSizeSamples;
            this.DcBinSkipCount = dcBinSkipCount;
        }

        [DataMember(Name = nameof(FrequencyHistoryLengthSeconds), IsRequired = true)]
        public double FrequencyHistoryLengthSeconds { get; private set; }

        /// <summary>
        /// Null means no window size was chosen. Stored data without the member also reads back as
        /// null.
        /// </summary>
        [DataMember(Name = nameof(WindowSizeSamples), IsRequired = false)]
        public int? WindowSizeSamples { get; private set; }

        /// <summary>
        /// When this member is missing from stored data, the OnDeserializing callback below makes
        /// it 2 instead of 0.
        /// </summary>
        [DataMember(Name = nameof(DcBinSkipCount), IsRequired = false)]
        public int DcBinSkipCount { get; private set; }

        public static VibrographyOptions CreateWithDefaults()
        {
            return new VibrographyOptions(DefaultFrequencyHistoryLengthSeconds, null, DefaultDcBinSkipCount);
        }

        /// <summary>
        /// Runs before members are read. DcBinSkipCount is optional in stored data, and without
        /// this default it would be 0.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            this.DcBinSkipCount = DefaultDcBinSkipCount;
        }
    }
}
