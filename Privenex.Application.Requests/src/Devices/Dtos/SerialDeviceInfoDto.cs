/*
 * Base for device info reached over a serial port, adding the port name to the name and detection
 * type.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public abstract class SerialDeviceInfoDto : DeviceInfoDto
    {
        protected SerialDeviceInfoDto(string name, DetectionDeviceTypeDto type, string portName)
            : base(name, type)
        {
            PortName = portName;
        }

        public string PortName { get; }
    }
}
