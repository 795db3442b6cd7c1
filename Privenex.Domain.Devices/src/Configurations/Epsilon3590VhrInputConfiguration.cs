/*
 * Holds the serial connection settings and active flag for this input device. The constructor and
 * the OnDeserialized callback both call PostInitialize, so ConnectionOptions is not null right
 * after either path.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "Epsilon3590VhrInputConfiguration", Namespace = ""), Serializable]
    public class Epsilon3590VhrInputConfiguration : IInputConfiguration
    {
        public Epsilon3590VhrInputConfiguration()
        {
            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            // A loaded configuration without ConnectionOptions gets default serial port options
            // here, because the serializer runs no initializers.
            ConnectionOptions ??= new SerialPortOptions();
        }

        [DataMember(Name = "ConnectionOptions")]
        public SerialPortOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        public bool PreventSerialization { get; set; }
        public string Id => "Epsilon3590VHR";
    }
}
