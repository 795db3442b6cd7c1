/*
 * A data-contract record of one light device's settings: port, device name, trigger mode and
 * whether it runs on application start. RunOnApplicationStart is stored under the contract name
 * "IsActive".
 */
namespace Privenex.Domain.Devices.LightControl
{
    using System.Runtime.Serialization;

    /// <inheritdoc />
    [DataContract(Name = "LightControlConfiguration")]
    public class LightControlConfiguration : ILightControlConfiguration
    {
        [DataMember(Name = "IsActive")]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "PortName")]
        public string? PortName { get; set; }
        
        [DataMember(Name = "DeviceName")]
        public string? DeviceName { get; set; }

        [DataMember(Name = "TriggerMode")]
        public LightControlTriggerMode TriggerMode { get; set; }
    }
}
