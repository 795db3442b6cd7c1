// Stand-in for the Xceed WPF toolkit, which no registry here serves: a text box that holds a whole number within Minimum..Maximum.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike the toolkit's IntegerUpDown, which is not a TextBox and steps its value with spin
    /// buttons, arrow keys and the mouse wheel by an Increment, this stub is a plain TextBox with
    /// no spinner and no Increment.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        public int? Value { get => (int?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public int Minimum { get => (int)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public int Maximum { get => (int)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        /// <summary>
        /// Typed text becomes the value when it is a whole number; anything else is replaced by the value on leaving.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var number))
                Value = number;
            Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((IntegerUpDown)d).Text = ((int?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = (IntegerUpDown)d;
            return baseValue is int value ? System.Math.Min(System.Math.Max(value, control.Minimum), control.Maximum) : baseValue;
        }
    }
}
