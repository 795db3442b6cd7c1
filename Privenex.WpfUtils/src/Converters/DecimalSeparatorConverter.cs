/*
 * Formats a value as text and swaps its decimal separator. Convert shows it with the current
 * culture's separator, and ConvertBack always normalizes to a dot. An optional string parameter
 * supplies a format.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Privenex.WpfUtils.Converters;

public class DecimalSeparatorConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // The binding's culture argument is ignored and CurrentCulture decides. For example, "1.5"
    // becomes "1,5" under a culture whose separator is a comma.
    CultureInfo ci = CultureInfo.CurrentCulture;
    string valueString = GetValueString(value, parameter);
    if (ci.NumberFormat.NumberDecimalSeparator == ".")
      return valueString?.Replace(",", ".");
    else
      return valueString?.Replace(".", ",");
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    return GetValueString(value, parameter)?.Replace(",", ".");
  }

  private static string GetValueString(object value, object parameter)
  {
    // The parameter must be a string or null, because other types throw on the cast. A parameter
    // of "N2" builds the format "{0:N2}".
    string format = (string) parameter;
    if (format == null)
    {
      return value?.ToString();
    }

    return string.Format(@"{0:" + format + "}", value);
  }
}
