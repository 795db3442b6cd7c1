/*
 * HeController input settings, with COM port options defaulting to a new ComPortDto.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class HeControllerInputConfigurationDto : InputDeviceConfigurationDto
    {
        public ComPortDto ConnectionOptions { get; set; } = new ComPortDto();
    }
}
