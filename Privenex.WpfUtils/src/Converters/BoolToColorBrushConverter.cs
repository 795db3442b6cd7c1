/*
 * Maps a boolean binding value to one of two brushes. As a markup extension that returns itself,
 * it can be used inline in XAML. Both brushes default to application resources that are looked up
 * when the converter is constructed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup; // Added to make this WPF component
using System.Windows.Media;

namespace Privenex.WpfUtils.Converters;

/// <summary>
/// WPF component to convert a boolean value to one of two <see cref="SolidColorBrush"/> values.
/// </summary>
public class BoolToColorBrushConverter : MarkupExtension, IValueConverter
{
  public SolidColorBrush TrueColor { get; set; }
  public SolidColorBrush FalseColor { get; set; }

  public BoolToColorBrushConverter()
  {
    // FindResource runs in the constructor, so Application.Current must exist and both keys must
    // resolve at that moment. The casts also require each resource to be a SolidColorBrush.
    TrueColor = (SolidColorBrush) System.Windows.Application.Current.FindResource("MaterialDesign.Brush.Primary.Light");
    FalseColor = (SolidColorBrush) System.Windows.Application.Current.FindResource("MaterialDesign.Brush.ValidationError"); 
  }

  public override object ProvideValue(IServiceProvider serviceProvider)
  {
    return this;
  }

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Null gives FalseColor, but a non-null value that is not a bool throws on the cast.
    var boolean = value != null && (bool) value;

    return boolean ? TrueColor : FalseColor;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
