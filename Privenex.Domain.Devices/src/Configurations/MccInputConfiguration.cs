/*
 * Adds a total sample rate to the analog input settings. The constructor sets DeviceId to 0 when
 * it is unset, and OnDeserializing presets TotalSampleRate to 50000 before the stored members are
 * applied.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "MccInputConfiguration", Namespace = "")]
    public class MccInputConfiguration : AnalogInputConfiguration
    {
        public MccInputConfiguration()
        {
            DeviceId ??= 0;
        }

        public override string Id => "MCC Analog Input";

        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // Without this, an absent TotalSampleRate would load as 0, because the initializer
            // does not run during loading.
            TotalSampleRate = DefaultTotalSampleRate;
        }

        private const int DefaultTotalSampleRate = 50000;

        [DataMember(Name = "TotalSampleRate", IsRequired = false)]
        public int TotalSampleRate { get; set; } = DefaultTotalSampleRate;
    }
}
