/*
 * Computes an offset for a slider's value label from a double value, with the orientation passed
 * as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Privenex.WpfUtils.Converters;

[ValueConversion(typeof(double), typeof(double), ParameterType = typeof(Orientation))]
internal class SliderValueLabelPositionConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    if (parameter is Orientation orientation)
    {
      if (value is double slideValue)
      {
        // The parameter must be an Orientation object, not a string. A horizontal value of 20
        // gives -20 × 0.5 + 9 = -1, and a vertical value of 20 gives -24. Any other input returns
        // 0.
        return orientation switch
        {
          Orientation.Horizontal => -slideValue * 0.5d + 9d,
          Orientation.Vertical => -slideValue - 4d,
          _ => throw new ArgumentOutOfRangeException()
        };
      }
    }

    return 0d;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
