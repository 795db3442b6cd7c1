// Stand-in for GalriNor.Common, which no registry here serves: image pyramids and JPEG encoding of grayscale images for the API's image streaming, handed on to OpenCvSharp.
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using OpenCvSharp;

namespace GalriNor.Common.Types
{
    public class JpegFormat
    {
        /// <summary>JPEG quality, 0 to 100.</summary>
        public int Quality { get; set; } = 95;
    }

    public static class GrayscaleImageEncoder
    {
        /// <summary>A buffer size that holds the encoded image whatever its content.</summary>
        public static int EstimateMaxBufferSize(int width, int height, JpegFormat format) => 2 * width * height + 0x1000;

        /// <summary>Encodes 8-bit grayscale pixels (rows without padding) into the buffer and returns the encoded length.</summary>
        public static int Encode(byte[] data, int width, int height, JpegFormat format, byte[] buffer)
        {
            using var mat = Mat.FromPixelData(height, width, MatType.CV_8UC1, data);
            Cv2.ImEncode(".jpg", mat, out var encoded, new ImageEncodingParam(ImwriteFlags.JpegQuality, format.Quality));
            encoded.CopyTo(buffer, 0);
            return encoded.Length;
        }
    }

    public static partial class GridCvOperations
    {
        /// <summary>Gaussian pyramid: item i is the image halved i + 1 times.</summary>
        public static DisposableList<ImageB> PyrDown(ImageB image, int levels)
        {
            var pyramid = new DisposableList<ImageB>(levels);
            using var current = Mat.FromPixelData(image.Height, image.Width, MatType.CV_8UC1, image.GetData()).Clone();
            for (var level = 0; level < levels; level++)
            {
                Cv2.PyrDown(current, current);
                current.GetArray(out byte[] pixels);
                pyramid.Add(ImageB.CreateFromArray(pixels, current.Width, current.Height));
            }
            return pyramid;
        }
    }
}
