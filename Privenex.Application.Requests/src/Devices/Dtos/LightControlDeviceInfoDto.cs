/*
 * Serial device info for a light control device, with the type fixed to LightControl and its
 * trigger mode recorded.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class LightControlDeviceInfoDto : SerialDeviceInfoDto
    {
        public LightControlDeviceInfoDto(string name, string portName, TriggerModeDto triggerMode)
            : base(name, DetectionDeviceTypeDto.LightControl, portName)
        {
            TriggerMode = triggerMode;
        }

        public TriggerModeDto TriggerMode { get; }
    }
}
