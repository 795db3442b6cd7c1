/*
 * Abstract base for analog output settings. Derived types supply Id, and only
 * RunOnApplicationStart (stored as IsActive) and DeviceId are data-contract members, so
 * PreventSerialization is never written.
 */
using System;
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "AnalogOutputConfiguration", Namespace = ""), Serializable]
    public abstract class AnalogOutputConfiguration : IOutputConfiguration
    {
        public abstract string Id { get; }

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = true)]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "DeviceId", IsRequired = true)]
        public int? DeviceId { get; set; }
    }
}
