/*
 * Holds the settings for a digital input connection and keeps them complete whether the object is
 * built in code or loaded by the data-contract serializer. The constructor and the OnDeserialized
 * callback share PostInitialize, which fills null options and strings and a zero ValueCount.
 * OnDeserializing presets IgnoreWhiteSpaceMessages before the stored members are read.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "DigitalInputConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpClientOptions))]
    public class DigitalInputConfiguration : IInputConfiguration
    {
        public DigitalInputConfiguration()
        {
            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        /// <summary>
        /// The serializer skips constructors and initializers, so this sets the true default before
        /// members are read. A stored value still overrides it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            IgnoreWhiteSpaceMessages = true;
        }

        private void PostInitialize()
        {
            // A missing connection falls back to serial port options. The KnownType attributes let
            // a loaded value be either SerialPortOptions or TcpClientOptions.
            ConnectionOptions ??= new SerialPortOptions();
            ValueDelimiter ??= "|";
            UndefinedValue ??= string.Empty;
            MessagePrefix ??= string.Empty;
            // Zero counts as unset, whether from a fresh object or an absent member, and becomes
            // 4. An explicitly stored 0 also ends up as 4.
            if (ValueCount == 0)
                ValueCount = 4;
        }

        [DataMember(Name = "DecimalPoint")]
        public bool DecimalPoint { get; set; } = true;

        [DataMember(Name = "ValueDelimiter")]
        public string? ValueDelimiter { get; set; }

        [DataMember(Name = "UndefinedValue")]
        public string? UndefinedValue { get; set; }

        [DataMember(Name = "NumberLength", IsRequired = false)]
        public int NumberLength { get; set; }

        [DataMember(Name = "ConnectionOptions")]
        public IClientOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "IgnoreWhiteSpaceMessages", IsRequired = false)]
        public bool IgnoreWhiteSpaceMessages { get; set; } = true;

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        [DataMember(Name = "ValueCount", IsRequired = false)]
        public int ValueCount { get; set; }

        [DataMember(Name = "MessagePrefix", IsRequired = false)]
        public string? MessagePrefix { get; set; }

        public string Id => "Digital Input";
        public bool PreventSerialization { get; set; }
    }
}
