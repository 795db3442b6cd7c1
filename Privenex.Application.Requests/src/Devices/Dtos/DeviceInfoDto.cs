/*
 * Immutable base for device descriptions: a name and a detection type, set once by subclass
 * constructors.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public abstract class DeviceInfoDto
    {
        protected DeviceInfoDto(string name, DetectionDeviceTypeDto type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public DetectionDeviceTypeDto Type { get; }
    }
}
