/*
 * Recording thresholds and buffer limits, with defaults set both by the constructor and before
 * deserialization, so any member absent from stored data keeps its default. MaxBufferMemoryMb
 * defaults to five percent of physical memory. No check runs after deserialization, so stored
 * values are used as read.
 */
namespace Privenex.Domain.Settings
{
    using System.Runtime.Serialization;
    using Utils.Common;
    using Utils.Common.Extensions;

    [DataContract(Name = "RemainingRecordingTimeSettings")]
    public class RecordingSettings
    {
        /// <summary>
        /// Default values for the CautionMin and CriticalMin members.
        /// </summary>
        private const int DefaultCautionMin = 5;
        private const int DefaultCriticalMin = 1;
        private const double DefaultPreTriggerRecordingDelaySeconds = 2;
        private const double DefaultComputationQueueLengthSeconds = 2;

        public RecordingSettings() => this.InitializeDefaults();

        [DataMember(Name = nameof(CautionMin))]
        public int CautionMin { get; set; }

        [DataMember(Name = nameof(CriticalMin))]
        public int CriticalMin { get; set; }

        [DataMember(Name = nameof(MaxBufferMemoryMb))]
        public int MaxBufferMemoryMb { get; set; }

        [DataMember(Name = nameof(PreTriggerRecordingDelaySeconds))]
        public double PreTriggerRecordingDelaySeconds { get; set; }

        [DataMember(Name = nameof(ComputationQueueLengthSeconds))]
        public double ComputationQueueLengthSeconds { get; set; }

        #region Initialization

        /// <summary>
        /// The serializer does not call the constructor, so this callback is the only source of
        /// defaults for a deserialized instance.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            this.InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            this.CautionMin = DefaultCautionMin;
            this.CriticalMin = DefaultCriticalMin;
            this.MaxBufferMemoryMb = GetDefaultMaxBufferMemoryMb();
            this.PreTriggerRecordingDelaySeconds = DefaultPreTriggerRecordingDelaySeconds;
            this.ComputationQueueLengthSeconds = DefaultComputationQueueLengthSeconds;
        }

        private static int GetDefaultMaxBufferMemoryMb()
        {
            // Total physical memory is converted from bytes to megabytes before the percentage is
            // taken.
            var totalMemoryMb = MemoryMonitor.GetTotalPhysicalMemoryBytes().Convert(MemoryUnit.B, MemoryUnit.MB);
            var defaultMaxBufferMemoryMb = totalMemoryMb * 0.05;
            // Adding 0.5 before the int cast, which truncates, rounds half up. For example, 8000
            // MB gives 400.0 and then 400, and 8191 MB gives 409.55, then 410.05, then 410.
            var roundedDefaultMaxBufferMemoryMb = (int)(defaultMaxBufferMemoryMb + 0.5);
            return roundedDefaultMaxBufferMemoryMb;
        }

        #endregion
    }
}
