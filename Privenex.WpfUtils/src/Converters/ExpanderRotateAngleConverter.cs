/*
 * Turns an expand direction into a rotation angle in degrees, scaled by an optional numeric
 * parameter. The shared Instance lets bindings reuse one converter.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Privenex.WpfUtils.Converters;

internal class ExpanderRotateAngleConverter : IValueConverter
{
  public static readonly ExpanderRotateAngleConverter Instance = new();

  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    double multiplier = 1d;
    if (parameter != null)
    {
      // An unparsable parameter falls back to 1, and parsing uses the current culture. For
      // example, parameter "0.5" with Left gives 90 × 0.5 = 45.
      if (!double.TryParse(parameter.ToString(), out multiplier))
        multiplier = 1d;
    }

    if (value is ExpandDirection direction)
    {
      switch (direction)
      {
        case ExpandDirection.Left:
          return 90d * multiplier;
        case ExpandDirection.Right:
          return -90d * multiplier;
      }
    }

    // Up, Down and values that are not a direction all give 0.
    return 0d;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
