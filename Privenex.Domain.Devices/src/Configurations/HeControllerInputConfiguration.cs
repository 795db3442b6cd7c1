/*
 * Holds the serial connection settings and active flag for this input device. Both the constructor
 * and the public OnDeserialized callback run PostInitialize, so a missing ConnectionOptions is
 * replaced.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "HeControllerInputConfiguration", Namespace = ""), Serializable]
    public class HeControllerInputConfiguration : IInputConfiguration
    {
        public HeControllerInputConfiguration()
        {
            PostInitialize();
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            // Default serial options stand in whenever none were set in code or found in the
            // stored data.
            ConnectionOptions ??= new SerialPortOptions();
        }

        [DataMember(Name = "ConnectionOptions")]
        public SerialPortOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        public bool PreventSerialization { get; set; }

        public string Id => "HE Controller";
    }
}
