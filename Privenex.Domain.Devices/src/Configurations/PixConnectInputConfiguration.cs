/*
 * Holds the serial connection settings and active flag for this input device. The constructor and
 * OnDeserialized both call PostInitialize, so ConnectionOptions is not null after either path.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "PixConnectInputConfiguration", Namespace = ""), Serializable]
    public class PixConnectInputConfiguration : IInputConfiguration
    {
        public string Id => "Optris PIX Connect";

        public PixConnectInputConfiguration()
        {
            PostInitialize();
        }

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        [DataMember(Name = "ConnectionOptions")]
        public SerialPortOptions? ConnectionOptions { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            // Only a null value is replaced, so stored serial options are kept unchanged.
            ConnectionOptions ??= new SerialPortOptions();
        }
    }
}
