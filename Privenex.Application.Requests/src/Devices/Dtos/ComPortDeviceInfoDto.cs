/*
 * Serial device info for a plain COM port device, with the type fixed to ComPortDevice.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class ComPortDeviceInfoDto : SerialDeviceInfoDto
    {
        public ComPortDeviceInfoDto(string name, string portName)
            : base(name, DetectionDeviceTypeDto.ComPortDevice, portName)
        {
        }
    }
}
