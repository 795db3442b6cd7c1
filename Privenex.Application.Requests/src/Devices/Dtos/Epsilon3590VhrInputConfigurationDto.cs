/*
 * Epsilon3590Vhr input settings whose constructor fills ConnectionOptions with default COM port
 * values.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public class Epsilon3590VhrInputConfigurationDto : InputDeviceConfigurationDto
{
    public Epsilon3590VhrInputConfigurationDto()
    {
        ConnectionOptions = new ComPortDto();
    }

    public ComPortDto ConnectionOptions { get; set; }
}
