/*
 * Image streaming settings with defaults of decimation level 1, JPEG quality 85 and 14 frames per
 * second.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class ImageStreamingOptionsDto
    {
        public int DecimationLevel { get; set; } = 1;
        public int JpegQuality { get; set; } = 85;
        public int Fps { get; set; } = 14;
    }
}
