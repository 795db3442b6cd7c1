/*
 * Carries three required integers for image streaming: decimation level, JPEG quality and frames
 * per second. None has a default or a range check, so a fresh object holds zeros.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "ImageStreamingOptions", Namespace = "")]
    public class ImageStreamingOptions
    {
        public ImageStreamingOptions()
        {
        }

        [DataMember(Name = "DecimationLevel", IsRequired = true)]
        public int DecimationLevel { get; set; }

        [DataMember(Name = "JpegQuality", IsRequired = true)]
        public int JpegQuality { get; set; }

        [DataMember(Name = "Fps", IsRequired = true)]
        public int Fps { get; set; }
    }
}
