/*
 * Shared base for Advantech device info that adds an integer device Id to the name and detection
 * type.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public abstract class AdvantechDeviceInfoDto : DeviceInfoDto
    {
        protected AdvantechDeviceInfoDto(string name, int id, DetectionDeviceTypeDto type)
            : base(name, type)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
