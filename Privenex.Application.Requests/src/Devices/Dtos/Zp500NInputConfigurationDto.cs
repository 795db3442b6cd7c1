/*
 * ZP500N input settings: COM port options created by the constructor, plus a numeric format
 * setting.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public class Zp500NInputConfigurationDto : InputDeviceConfigurationDto
{
    public Zp500NInputConfigurationDto()
    {
        ConnectionOptions = new ComPortDto();
    }

    public ComPortDto ConnectionOptions { get; set; }

    public Zp500NNumericFormatDto NumericFormat { get; set; }
}
