/*
 * DOLI output settings: a COM port that the constructor fills with default values, so it is
 * non-null on a new instance, plus four integer value multipliers.
 */
namespace Privenex.Application.Requests.Devices.Dtos;

public class DoliConfigurationDto : OutputDeviceConfigurationDto
{
    public DoliConfigurationDto()
    {
        ComPort = new ComPortDto();
    }

    public ComPortDto ComPort { get; set; }

    public int Value0Multiplier { get; set; }

    public int Value1Multiplier { get; set; }

    public int Value2Multiplier { get; set; }

    public int Value3Multiplier { get; set; }
}
