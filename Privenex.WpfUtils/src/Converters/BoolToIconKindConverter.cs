/*
 * Converts between a boolean and two lightbulb icon kinds in both directions. As a markup
 * extension returning itself, it can be written inline in XAML without declaring a resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;

namespace Privenex.WpfUtils.Converters;

/// <summary>
/// A converter that converts to and from bool and <see cref="PackIconKind.LightbulbOutline"/>
/// and <see cref="PackIconKind.LightbulbOff"/> respectively.
/// </summary>
public class BoolToIconKindConverter : MarkupExtension, IValueConverter
{
  public override object ProvideValue(IServiceProvider serviceProvider)
  {
    return this;
  }

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Only an actual true bool gives LightbulbOutline. False, null and values of any other type
    // all give LightbulbOff.
    bool valueToBool = false;
    bool convert = false;
    if (value is bool boolValue)
    {
      valueToBool = boolValue;
      convert = true;
    }

    return (convert && valueToBool) ? PackIconKind.LightbulbOutline : PackIconKind.LightbulbOff;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    if (value is PackIconKind packIconKind)
    {
      if (packIconKind == PackIconKind.LightbulbOutline)
        return true;
      if (packIconKind == PackIconKind.LightbulbOff)
        return false;
    }

    // Binding.DoNothing leaves the source untouched for any other icon kind or a non-icon value.
    return Binding.DoNothing;
  }
}
