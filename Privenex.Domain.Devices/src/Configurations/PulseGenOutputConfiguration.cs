/*
 * Holds PulseGen output settings: a serial connection, optional output and trigger modes, and a
 * default increment size. Initializers give a fresh object serial options and a 0.001 increment.
 * OnDeserialized restores the same defaults after loading when they are missing.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Protocols.PulseGen;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "PulseGenOutputConfiguration", Namespace = ""), Serializable]
    public class PulseGenOutputConfiguration : IOutputConfiguration
    {
        private const double DefaultIncrementSizeValue = 0.001;
        public string Id => "PulseGen";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive")]
        public bool RunOnApplicationStart { get; set; }

        /// <summary>
        /// Null when unset or absent from the stored data.
        /// </summary>
        [DataMember(Name = "OutputMode")]
        public PulseGenOutputMode? OutputMode { get; set; }

        [DataMember(Name = "TriggerMode")]
        public PulseGenTriggerMode? TriggerMode { get; set; }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            ConnectionOptions ??= new SerialPortOptions();

            // A stored or absent value of 0 becomes 0.001. Any other value, negative ones
            // included, is kept.
            if (DefaultIncrementSize == 0)
                DefaultIncrementSize = DefaultIncrementSizeValue;
        }

        [DataMember(Name = "DefaultIncrementSize")]
        public double DefaultIncrementSize { get; set; } = DefaultIncrementSizeValue;

        [DataMember(Name = "ConnectionOptions")]
        public SerialPortOptions ConnectionOptions { get; set; } = new();
    }
}
