// Stand-in for OxyPlot.Wpf, which no registry here serves: exports a plot to a bitmap, handed on to the served OxyPlot.SkiaSharp PNG exporter.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; } = 600;

        public int Height { get; set; } = 400;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            using var stream = new MemoryStream();
            new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height }.Export(model, stream);
            stream.Position = 0;
            var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var frame = decoder.Frames[0];
            frame.Freeze();
            return frame;
        }
    }

    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this System.Windows.Media.Color color) => OxyColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}
