/*
 * Holds the active flag, stored as IsActive, and the required serial port settings for this
 * output. ComPort starts with default options on construction and is read from the stored data on
 * load.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "HpVideoConfiguration", Namespace = ""), Serializable]
    public class HpVideoConfiguration : IOutputConfiguration
    {
        public string Id => "HP Video";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = true)]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "ComPort", IsRequired = true)]
        public SerialPortOptions ComPort { get; set; } = new();
    }
}
