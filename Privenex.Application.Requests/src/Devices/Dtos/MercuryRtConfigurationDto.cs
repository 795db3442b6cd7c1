/*
 * MercuryRt output settings for text values: delimiter, undefined-value text, decimal point,
 * number length, white-space skipping and connection options.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class MercuryRtConfigurationDto : OutputDeviceConfigurationDto
    {
        public MercuryRtConfigurationDto()
        {
            // The connection starts as a default COM port and can be replaced by any other
            // IConnectionOptionsDto.
            ConnectionOptions = new ComPortDto();
        }

        public string ValueDelimiter { get; set; }

        public string UndefinedValue { get; set; }

        public bool DecimalPoint { get; set; }

        public int NumberLength { get; set; }

        public bool IgnoreWhiteSpaceMessages { get; set; }

        public IConnectionOptionsDto ConnectionOptions { get; set; }
    }
}
