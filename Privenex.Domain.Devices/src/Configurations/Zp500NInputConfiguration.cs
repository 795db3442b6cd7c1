/*
 * Holds the serial connection settings, numeric format and active flag for this input device. The
 * constructor and OnDeserialized both call PostInitialize, which supplies connection options when
 * none exist.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Protocols.ZP500N;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "Zp500NInputConfiguration", Namespace = ""), Serializable]
    public class Zp500NInputConfiguration : IInputConfiguration
    {
        public string Id => "ZP-500N";

        public Zp500NInputConfiguration()
        {
            PostInitialize();
        }

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        [DataMember(Name = "ConnectionOptions")]
        public SerialPortOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "NumericFormat")]
        public Zp500NNumericFormat NumericFormat { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            // The 2400 baud rate applies only when no options exist. A stored ConnectionOptions
            // keeps its own baud rate.
            ConnectionOptions ??= new SerialPortOptions {BaudRate = 2400};
        }
    }
}
