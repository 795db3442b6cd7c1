/*
 * Output channel settings. The device name and channel are fixed at construction, while the
 * optional minimum, maximum and increment stay null until set.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class OutputConfigDto
    {
        public OutputConfigDto(string deviceName, string deviceChannel)
        {
            DeviceName = deviceName;
            DeviceChannel = deviceChannel;
        }

        public string DeviceName { get; }
        public string DeviceChannel { get; }
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public double? IncrementSize { get; set; }
    }
}
