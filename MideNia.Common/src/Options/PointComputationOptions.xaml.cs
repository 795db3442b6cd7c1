/*
 * Code-behind for a WPF user control. Besides loading its XAML in the constructor, it registers
 * two integer dependency properties, MinWidthPx and MinHeightPx, which its markup or a parent can
 * set or bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    public partial class PointComputationOptionsSelector : UserControl
    {
        /// <summary>
        /// The default of 1 applies until a value is set or bound, and MinHeightPx uses the same
        /// default.
        /// </summary>
        public static readonly DependencyProperty MinWidthPxProperty = DependencyProperty.Register(
            nameof(MinWidthPx), typeof(int), typeof(PointComputationOptionsSelector),
            new PropertyMetadata(1));
        public int MinWidthPx
        {
            get => (int)GetValue(MinWidthPxProperty);
            set => SetValue(MinWidthPxProperty, value);
        }

        public static readonly DependencyProperty MinHeightPxProperty = DependencyProperty.Register(
            nameof(MinHeightPx), typeof(int), typeof(PointComputationOptionsSelector),
            new PropertyMetadata(1));
        public int MinHeightPx
        {
            get => (int)GetValue(MinHeightPxProperty);
            set => SetValue(MinHeightPxProperty, value);
        }

        public PointComputationOptionsSelector() => InitializeComponent();
    }
}
