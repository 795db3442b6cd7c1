/*
 * Serial device info tagged as DetectionDeviceType.LightControl, adding the trigger mode and
 * whether the device lets it be changed. When the mode is not adjustable, the stored mode is
 * simply whatever the creator passed.
 */
namespace Privenex.Domain.Devices.LightControl
{
    /// <summary>
    /// Represents device info for the light control adapter.
    /// </summary>
    public class LightControlDeviceInfo : SerialDeviceInfo
    {
        public LightControlDeviceInfo(string name, string portName, LightControlTriggerMode triggerMode, bool isTriggerModeAdjustable)
            : base(name, DetectionDeviceType.LightControl, portName)
        {
            this.TriggerMode = triggerMode;
            this.IsTriggerModeAdjustable = isTriggerModeAdjustable;
        }

        public LightControlTriggerMode TriggerMode { get; }

        public bool IsTriggerModeAdjustable { get; }
    }
}
