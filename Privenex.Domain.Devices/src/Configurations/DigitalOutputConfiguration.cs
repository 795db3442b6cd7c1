/*
 * Holds the settings for a digital output connection and completes them after construction or
 * data-contract loading. PostInitialize is shared by the constructor and the OnDeserialized
 * callback, and it replaces null options, null strings and zero counts with defaults.
 * OnDeserializing presets IgnoreWhiteSpaceMessages before the stored members are applied.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "DigitalOutputConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpServerOptions))]
    public class DigitalOutputConfiguration : IOutputConfiguration
    {
        public DigitalOutputConfiguration()
        {
            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // This runs before members are read because loading skips the true initializer.
            // Without it, a configuration lacking this member would load as false.
            IgnoreWhiteSpaceMessages = true;
        }

        private void PostInitialize()
        {
            // ConnectionOptions is typed IServerOptions. The KnownType attributes let a loaded
            // value be SerialPortOptions or TcpServerOptions, and null falls back to serial
            // options.
            ConnectionOptions ??= new SerialPortOptions();
            ValueDelimiter ??= "|";
            UndefinedValue ??= string.Empty;
            MessagePrefix ??= string.Empty;
            // Exactly 0 is treated as unset: IncrementSize becomes 1 and ValueCount becomes 8, so
            // a stored 0 is replaced too.
            if (IncrementSize == 0)
                IncrementSize = 1;
            if (ValueCount == 0)
                ValueCount = 8;
        }

        /// <summary>
        /// Stored under the element name IsActive, not under the property name.
        /// </summary>
        [DataMember(Name = "IsActive")]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "DecimalPoint")]
        public bool DecimalPoint { get; set; } = true;

        [DataMember(Name = "ValueDelimiter")]
        public string? ValueDelimiter { get; set; }

        [DataMember(Name = "UndefinedValue")]
        public string? UndefinedValue { get; set; }

        [DataMember(Name = "NumberLength", IsRequired = false)]
        public int NumberLength { get; set; }

        [DataMember(Name = "ConnectionOptions")]
        public IServerOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "IsIncrementalEnabled", IsRequired = false)]
        public bool IsIncrementalEnabled { get; set; }

        [DataMember(Name = "IncrementSize", IsRequired = false)]
        public double IncrementSize { get; set; }

        [DataMember(Name = "IgnoreWhiteSpaceMessages", IsRequired = false)]
        public bool IgnoreWhiteSpaceMessages { get; set; } = true;

        [DataMember(Name = "ValueCount", IsRequired = false)]
        public int ValueCount { get; set; }

        [DataMember(Name = "MessagePrefix", IsRequired = false)]
        public string? MessagePrefix { get; set; }

        public string Id => "Digital Output";
        public bool PreventSerialization { get; set; }
    }
}
