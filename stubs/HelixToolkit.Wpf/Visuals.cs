// Stand-in for HelixToolkit.Wpf, which no registry here serves: the sun light set-up and the billboard text item that the 3-D views use.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>An ambient light and one directional light, their strengths from 0 to 1.</summary>
    public class SunLight : ModelVisual3D
    {
        public static readonly DependencyProperty AmbientProperty = DependencyProperty.Register(
            nameof(Ambient), typeof(double), typeof(SunLight), new PropertyMetadata(0.4, (d, e) => ((SunLight)d).Update()));

        public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register(
            nameof(Brightness), typeof(double), typeof(SunLight), new PropertyMetadata(0.6, (d, e) => ((SunLight)d).Update()));

        public SunLight() => Update();

        public double Ambient
        {
            get => (double)GetValue(AmbientProperty);
            set => SetValue(AmbientProperty, value);
        }

        public double Brightness
        {
            get => (double)GetValue(BrightnessProperty);
            set => SetValue(BrightnessProperty, value);
        }

        private void Update()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Gray(Ambient)));
            lights.Children.Add(new DirectionalLight(Gray(Brightness), new Vector3D(-1, -1, -1)));
            Content = lights;
        }

        private static Color Gray(double value)
        {
            var b = (byte)(255 * System.Math.Clamp(value, 0, 1));
            return Color.FromRgb(b, b, b);
        }
    }

    /// <summary>A text shown at a 3-D position, facing the camera.</summary>
    public class BillboardTextItem
    {
        public string Text { get; set; }
        public Point3D Position { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Center;
    }
}
