// Stand-in for OxyPlot.SkiaSharp.Wpf, which no registry here serves: a plot view that draws its model as a picture rendered by the served OxyPlot.SkiaSharp.
using System.Windows;
using System.Windows.Media;
using OxyPlot.Wpf;

namespace OxyPlot.SkiaSharp.Wpf
{
    public class PlotView : PlotViewBase
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ActualModel == null || ActualWidth < 1 || ActualHeight < 1)
                return;

            var exporter = new OxyPlot.Wpf.PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight };
            drawingContext.DrawImage(exporter.ExportToBitmap(ActualModel), new Rect(RenderSize));
        }
    }
}
