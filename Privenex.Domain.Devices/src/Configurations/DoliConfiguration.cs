/*
 * Holds serial port settings and four per-value multipliers for this output. The constructor
 * starts with odd-parity port options. Both the constructor and the OnDeserialized callback run
 * PostInitialize, which turns any multiplier left at 0 into 10000.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "DoliConfiguration", Namespace = ""), Serializable]
    public class DoliConfiguration : IOutputConfiguration
    {
        public DoliConfiguration()
        {
            // Only objects built in code get this odd-parity port. A loaded configuration uses its
            // required stored ComPort, since loading skips the constructor.
            ComPort = new SerialPortOptions {Parity = Parity.Odd};
            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private const int DefaultMultiplier = 10000;

        public string Id => "DOLI";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = true)]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "ComPort", IsRequired = true)]
        public SerialPortOptions ComPort { get; set; }

        [DataMember(Name = "Value0Multiplier", IsRequired = true)]
        public int Value0Multiplier { get; set; }

        [DataMember(Name = "Value1Multiplier", IsRequired = true)]
        public int Value1Multiplier { get; set; }

        [DataMember(Name = "Value2Multiplier", IsRequired = true)]
        public int Value2Multiplier { get; set; }

        [DataMember(Name = "Value3Multiplier", IsRequired = true)]
        public int Value3Multiplier { get; set; }

        /// <summary>
        /// Each multiplier is checked on its own: for example, stored values 500, 0, 0, 2000 become
        /// 500, 10000, 10000, 2000.
        /// </summary>
        private void PostInitialize()
        {
            if (Value0Multiplier == 0)
                Value0Multiplier = DefaultMultiplier;

            if (Value1Multiplier == 0)
                Value1Multiplier = DefaultMultiplier;

            if (Value2Multiplier == 0)
                Value2Multiplier = DefaultMultiplier;

            if (Value3Multiplier == 0)
                Value3Multiplier = DefaultMultiplier;
        }
    }
}
