/*
 * Extension helpers that color OxyPlot models and build preset line and scatter series.
 * CopyToClipboard switches a plot to black on white, renders it to a bitmap the size of its view's
 * client area and passes it to the clipboard helper. It then restores the MaterialDesign theme
 * colors, even when export throws. Both color setters go through SetColors, which copies the
 * model's colors onto every axis.
 */
using static MideNia.Common.Resources.Colors;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace MideNia.Common.Graph.ViewModels
{
    public static class OxyPlotHelper
    {
        public static bool CopyToClipboard(this PlotModel plotModel)
        {
            plotModel.SetPrintableColors();

            try
            {
                var clientArea = plotModel.PlotView.ClientArea;
                // Adding 0.5 before the int cast rounds to the nearest pixel, e.g. a width of
                // 399.6 becomes 400.
                var width = (int)(clientArea.Width + 0.5);
                var height = (int)(clientArea.Height + 0.5);

                var exporter = new PngExporter
                {
                    Width = width,
                    Height = height,
                };

                var image = exporter.ExportToBitmap(plotModel);
                return Privenex.WpfUtils.ClipboardHelper.SetImageSafe(image);
            }
            finally
            {
                // Runs after the result is computed or after an exception, so the on-screen plot
                // always returns to the theme colors.
                plotModel.SetDefaultColors();
            }
        }

        public static void SetDefaultColors(this PlotModel plotModel)
        {
            // Colors are read from the theme resources on each call, so they follow the current
            // theme.
            var foreColor = MaterialDesignBody.Color.ToOxyColor();
            var backColor = MaterialDesignCardBackground.Color.ToOxyColor();
            SetColors(plotModel, foreColor, backColor);
        }

        public static void ApplyPlotModelColors(this Axis axis, PlotModel plotModel)
        {
            axis.TextColor = plotModel.TextColor;
            axis.TitleColor = plotModel.TitleColor;
            // Tick lines take the plot-area border color, so they follow the foreground color.
            axis.TicklineColor = plotModel.PlotAreaBorderColor;
        }

        public static LineSeries CreateLineSeries(string title, OxyColor color)
        {
            return new LineSeries
            {
                Title = title,
                MarkerType = MarkerType.None,
                MarkerSize = 3,
                Color = color,
                CanTrackerInterpolatePoints = false,
                StrokeThickness = 1,
            };
        }

        public static ScatterSeries CreateScatterSeries(OxyColor color, bool isVisible, MarkerType markerType = MarkerType.Square)
        {
            // Marker outlines get the theme body color once, at creation; SetColors changes only
            // the model and axes, so later color switches leave series untouched.
            var scatterTextColor = MaterialDesignBody.Color.ToOxyColor();
            return new ScatterSeries
            {
                IsVisible = isVisible,
                MarkerType = markerType,
                MarkerSize = 5,
                MarkerStrokeThickness = 1,
                MarkerStroke = scatterTextColor,
                MarkerFill = color
            };
        }

        public static void SetPrintableColors(this PlotModel plotModel)
        {
            SetColors(plotModel, OxyColors.Black, OxyColors.White);
        }

        private static void SetColors(PlotModel plotModel, OxyColor foregroundColor, OxyColor backgroundColor)
        {
            plotModel.Background = backgroundColor;
            plotModel.TitleColor = foregroundColor;
            plotModel.TextColor = foregroundColor;
            plotModel.PlotAreaBorderColor = foregroundColor;

            // Model colors must be assigned before this loop, because ApplyPlotModelColors reads
            // them back from the model.
            foreach (Axis axis in plotModel.Axes) //x/y axis, grid
            {
                axis.ApplyPlotModelColors(plotModel);
            }
        }
    }
}
