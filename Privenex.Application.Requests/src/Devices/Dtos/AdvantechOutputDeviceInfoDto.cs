/*
 * Advantech device info whose detection type the constructor fixes to AdvantechOutput.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class AdvantechOutputDeviceInfoDto : AdvantechDeviceInfoDto
    {
        public AdvantechOutputDeviceInfoDto(string name, int id)
            : base(name, id, DetectionDeviceTypeDto.AdvantechOutput)
        {
        }
    }
}
