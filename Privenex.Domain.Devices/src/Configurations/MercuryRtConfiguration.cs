/*
 * Holds the Mercury RT output settings stored as a data contract. A new instance gets its defaults
 * from initializers and the constructor, a loaded one from the two serialization callbacks. Either
 * way it ends with a connection, a delimiter and an undefined value that are not null, and
 * whitespace messages ignored unless stored otherwise.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    /// <summary>
    /// Settings of the Mercury RT output: text values over a serial port or a TCP server.
    /// </summary>
    [DataContract(Name = "MercuryRtConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpServerOptions))]
    public class MercuryRtConfiguration : IOutputConfiguration
    {
        public MercuryRtConfiguration()
        {
            // A new instance has no connection, so it starts with serial port options, "|" as the
            // delimiter and an empty undefined value.
            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Deserialization runs neither constructor nor initializers, so members missing from
            // the stored data are still null here and take the same defaults; loaded values are
            // kept.
            PostInitialize();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Runs before the members are read, so data without this optional member loads it as
            // true rather than false.
            IgnoreWhiteSpaceMessages = true;
        }

        private void PostInitialize()
        {
            ConnectionOptions ??= new SerialPortOptions();
            ValueDelimiter ??= "|";
            UndefinedValue ??= string.Empty;
        }

        [DataMember(Name = "IsActive")]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "DecimalPoint")]
        public bool DecimalPoint { get; set; } = true;

        [DataMember(Name = "ValueDelimiter")]
        public string? ValueDelimiter { get; set; }

        [DataMember(Name = "UndefinedValue")]
        public string? UndefinedValue { get; set; }

        /// <summary>
        /// Optional member; data without it loads 0.
        /// </summary>
        [DataMember(Name = "NumberLength", IsRequired = false)]
        public int NumberLength { get; set; }

        [DataMember(Name = "IgnoreWhiteSpaceMessages", IsRequired = false)]
        public bool IgnoreWhiteSpaceMessages { get; set; } = true;

        [DataMember(Name = "ConnectionOptions")]
        public IServerOptions? ConnectionOptions { get; set; }

        public string Id => "Mercury RT";

        public bool PreventSerialization { get; set; }
    }
}
