// Stand-in for HelixToolkit.Wpf, which no registry here serves: builds the gradient brushes and diffuse materials of the 3-D views.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class BrushHelper
    {
        /// <summary>Evenly spaced stops of the colours, left to right or top to bottom.</summary>
        public static LinearGradientBrush CreateGradientBrush(IList<Color> colors, bool horizontal = true)
        {
            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = horizontal ? new Point(1, 0) : new Point(0, 1) };
            for (var i = 0; i < colors.Count; i++)
                brush.GradientStops.Add(new GradientStop(colors[i], colors.Count > 1 ? (double)i / (colors.Count - 1) : 0));
            return brush;
        }

        /// <summary>The gradient cut into the given number of flat bands, each the gradient's colour at its middle.</summary>
        public static LinearGradientBrush CreateSteppedGradientBrush(LinearGradientBrush brush, int steps)
        {
            var stepped = new LinearGradientBrush { StartPoint = brush.StartPoint, EndPoint = brush.EndPoint };
            var stops = brush.GradientStops.OrderBy(s => s.Offset).ToList();
            for (var i = 0; i < steps; i++)
            {
                var color = ColorAt(stops, (i + 0.5) / steps);
                stepped.GradientStops.Add(new GradientStop(color, (double)i / steps));
                stepped.GradientStops.Add(new GradientStop(color, (double)(i + 1) / steps));
            }
            return stepped;
        }

        private static Color ColorAt(IReadOnlyList<GradientStop> stops, double offset)
        {
            if (offset <= stops[0].Offset) return stops[0].Color;
            for (var i = 1; i < stops.Count; i++)
            {
                if (offset > stops[i].Offset) continue;
                var a = stops[i - 1];
                var b = stops[i];
                var t = b.Offset > a.Offset ? (offset - a.Offset) / (b.Offset - a.Offset) : 0;
                return Color.FromArgb(Lerp(a.Color.A, b.Color.A, t), Lerp(a.Color.R, b.Color.R, t), Lerp(a.Color.G, b.Color.G, t), Lerp(a.Color.B, b.Color.B, t));
            }
            return stops[^1].Color;
        }

        private static byte Lerp(byte a, byte b, double t) => (byte)Math.Round(a + (b - a) * t);
    }

    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color) => CreateMaterial(new SolidColorBrush(color));

        /// <summary>A diffuse material of the brush at the given opacity, with specular and ambient parts where brushes are given.</summary>
        public static Material CreateMaterial(Brush brush, Brush specularBrush = null, Brush ambientBrush = null, double opacity = 1)
        {
            if (opacity < 1)
            {
                brush = brush.Clone();
                brush.Opacity = opacity;
            }

            var group = new MaterialGroup();
            var diffuse = new DiffuseMaterial(brush);
            if (ambientBrush is SolidColorBrush ambient) diffuse.AmbientColor = ambient.Color;
            group.Children.Add(diffuse);
            if (specularBrush != null) group.Children.Add(new SpecularMaterial(specularBrush, 100));
            return group;
        }
    }
}
