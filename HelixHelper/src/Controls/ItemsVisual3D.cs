using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixHelper.Controls
{
    /// <summary>
    /// Groups the visuals of the 3-D views; hits on visuals below one that is excluded do not move
    /// the zoom centre.
    /// </summary>
    public class ItemsVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty ExcludeFromHitTestsProperty = DependencyProperty.Register(
            nameof(ExcludeFromHitTests), typeof(bool), typeof(ItemsVisual3D), new PropertyMetadata(false));

        public bool ExcludeFromHitTests
        {
            get => (bool)GetValue(ExcludeFromHitTestsProperty);
            set => SetValue(ExcludeFromHitTestsProperty, value);
        }
    }
}
