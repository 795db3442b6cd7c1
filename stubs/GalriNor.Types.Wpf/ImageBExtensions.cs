// Stand-in for GalriNor.Types.Wpf, which no registry here serves: turns 8-bit grey ImageB frames into WPF bitmaps.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalriNor.Types.Grid;

namespace GalriNor.Types.Wpf
{
    public static class ImageBExtensions
    {
        /// <summary>A frozen Gray8 bitmap holding a copy of the pixels.</summary>
        public static BitmapSource ToBitmapSource(this ImageB image)
        {
            var bitmap = BitmapSource.Create(image.Width, image.Height, 96, 96, PixelFormats.Gray8, null, image.GetData(), image.Width);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>A Gray8 bitmap of the image's size, filled with its pixels, that later frames can be copied into.</summary>
        public static WriteableBitmap ToWritableBitmap(this ImageB image)
        {
            var bitmap = new WriteableBitmap(image.Width, image.Height, 96, 96, PixelFormats.Gray8, null);
            image.CopyToBitmapSource(bitmap);
            return bitmap;
        }

        /// <summary>Copies the pixels into a bitmap of the same size.</summary>
        public static void CopyToBitmapSource(this ImageB image, WriteableBitmap bitmap)
        {
            if (bitmap.PixelWidth != image.Width || bitmap.PixelHeight != image.Height)
                throw new ArgumentException("The bitmap size differs from the image size.", nameof(bitmap));
            bitmap.WritePixels(new Int32Rect(0, 0, image.Width, image.Height), image.GetData(), image.Width, 0);
        }
    }
}
