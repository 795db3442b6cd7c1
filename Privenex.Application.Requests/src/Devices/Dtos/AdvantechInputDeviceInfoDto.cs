/*
 * Advantech device info whose detection type the constructor fixes to AdvantechInput.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class AdvantechInputDeviceInfoDto : AdvantechDeviceInfoDto
    {
        public AdvantechInputDeviceInfoDto(string name, int id)
            : base(name, id, DetectionDeviceTypeDto.AdvantechInput)
        {
        }
    }
}
