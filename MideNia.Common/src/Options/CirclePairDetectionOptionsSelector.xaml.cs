/*
 * Code-behind for a user control whose layout comes from XAML through InitializeComponent. It adds
 * one string dependency property, UnitSuffix, which callers can set or bind to supply a unit text.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    public partial class CirclePairDetectionOptionsSelector : UserControl
    {
        public CirclePairDetectionOptionsSelector()
        {
            InitializeComponent();
        }
		
        public string UnitSuffix
        {
            get => (string) GetValue(UnitSuffixProperty);
            set => SetValue(UnitSuffixProperty, value);
        }

        public static readonly DependencyProperty UnitSuffixProperty =
            DependencyProperty.Register(nameof(UnitSuffix), typeof(string), typeof(CirclePairDetectionOptionsSelector), new PropertyMetadata());
    }
}
