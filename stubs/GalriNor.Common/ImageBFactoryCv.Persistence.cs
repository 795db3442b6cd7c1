// Stand-in for GalriNor.Common, which no registry here serves: the image file types the program reads and writes, and writing an 8- or 16-bit grayscale grid to an image file, handed on to OpenCvSharp.
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Types
{
    public static partial class ImageBFactoryCv
    {
        /// <summary>File masks of the image formats OpenCV reads and writes.</summary>
        public static readonly string[] ImageFileMasks = { "*.png", "*.bmp", "*.tif", "*.tiff", "*.jpg", "*.jpeg", "*.pgm" };
    }

    public static class GridFileExtensions
    {
        /// <summary>Writes the grid as a grayscale image; the file extension picks the format.</summary>
        public static void ToFile<T>(this IGridView<T> image, string filePath) where T : struct
        {
            using var grid = image.ToDeepCopy();
            using var mat = grid switch
            {
                Grid<byte> b => Mat.FromPixelData(b.Height, b.Width, MatType.CV_8UC1, b.GetData()),
                Grid<ushort> u => Mat.FromPixelData(u.Height, u.Width, MatType.CV_16UC1, u.GetData()),
                _ => throw new NotSupportedException($"Pixel type {typeof(T).Name} cannot be written to an image file.")
            };
            if (!Cv2.ImWrite(filePath, mat))
                throw new IOException($"Image '{filePath}' could not be written.");
        }
    }
}
