/*
 * HP video output settings; the constructor creates the COM port with default values.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class HpVideoConfigurationDto : OutputDeviceConfigurationDto
    {
        public HpVideoConfigurationDto()
        {
            ComPort = new ComPortDto();
        }

        public ComPortDto ComPort { get; set; }
    }
}
