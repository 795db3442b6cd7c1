/*
 * Holds the analog output settings with one optional range per output channel. The constructor and
 * OnDeserialized both call PostInitialize, which sets DeviceId to 0 when it is null and supplies a
 * two-slot range array when none is stored.
 */
using System;
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "MccOutputConfiguration", Namespace = ""), Serializable]
    public class MccOutputConfiguration : AnalogOutputConfiguration
    {
        public const int MaxOutputChannels = 2;

        public MccOutputConfiguration()
        {
            PostInitialize();
        }

        public override string Id => "MCC DAQ";

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            DeviceId ??= 0;
            // A null or empty array becomes two null entries. A stored array of any other length,
            // such as 1 or 3, is kept as it is.
            if (AnalogRanges == null || AnalogRanges.Length == 0)
            {
                AnalogRanges = new MccDaq.Range?[MaxOutputChannels];
            }
        }

        [DataMember(Name = "AnalogRanges")]
        public MccDaq.Range?[] AnalogRanges { get; private set; } = new MccDaq.Range?[MaxOutputChannels];
    }
}
