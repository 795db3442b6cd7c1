// Stand-in for GalriNor.Common, which no registry here serves: pixel-wise arithmetic on image grids.
using GalriNor.Types.Grid;

namespace GalriNor.Common.Types
{
    public static partial class GridCvOperations
    {
        /// <summary>Adds each pixel of the image to the 16-bit sum, saturating at 65535.</summary>
        public static void Add(ImageU16 sum, ImageB image)
        {
            for (int y = 0; y < sum.Height; y++)
                for (int x = 0; x < sum.Width; x++)
                    sum[x, y] = (ushort)Math.Min(ushort.MaxValue, sum[x, y] + image[x, y]);
        }

        /// <summary>Divides each pixel in place, rounding to nearest.</summary>
        public static void Divide(ImageU16 image, int divisor)
        {
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    image[x, y] = (ushort)Math.Round(image[x, y] / (double)divisor);
        }
    }
}
