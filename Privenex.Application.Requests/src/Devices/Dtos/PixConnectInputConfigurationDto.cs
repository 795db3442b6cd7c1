/*
 * PixConnect input settings whose constructor supplies default COM port connection options, so
 * they start non-null.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class PixConnectInputConfigurationDto : InputDeviceConfigurationDto
    {
        public PixConnectInputConfigurationDto()
        {
            ConnectionOptions = new ComPortDto();
        }

        public ComPortDto ConnectionOptions { get; set; }
    }
}
