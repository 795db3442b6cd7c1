// Stand-in for GalriNor.Common, which no registry here serves: resizes an image, handed on to OpenCvSharp.
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using OpenCvSharp;

namespace GalriNor.Common.Types
{
    public static class ImageBResizeExtensions
    {
        public static ImageB ResizeImage(this ImageB image, Size2I size, InterpolationFlags interpolation)
        {
            using var mat = GalriNor.Common.Features.GridMatExtensions.ToSharedMat(image);
            using var resized = mat.Resize(new Size(size.Width, size.Height), 0, 0, interpolation);
            resized.GetArray(out byte[] data);
            return ImageB.CreateFromArray(data, resized.Width, resized.Height);
        }
    }
}
