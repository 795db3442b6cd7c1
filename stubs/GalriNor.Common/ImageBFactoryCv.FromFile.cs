// Stand-in for GalriNor.Common, which no registry here serves: reads an image file as an 8-bit grayscale image, handed on to OpenCvSharp.
using System.IO;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Types
{
    public static partial class ImageBFactoryCv
    {
        /// <summary>Reads the file as 8-bit grayscale; a file OpenCV cannot read throws.</summary>
        public static ImageB FromFile(string path)
        {
            using var mat = Cv2.ImRead(path, ImreadModes.Grayscale);
            if (mat.Empty()) throw new IOException($"Image '{path}' could not be read.");
            mat.GetArray(out byte[] data);
            return ImageB.CreateFromArray(data, mat.Width, mat.Height);
        }
    }
}
