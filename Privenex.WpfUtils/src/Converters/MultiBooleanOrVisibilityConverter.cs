using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Linq;

// ReSharper disable SuggestBaseTypeForParameter

namespace Privenex.WpfUtils.Converters;

/// <summary>
/// Returns visible if any value is true. Otherwise returns collapsed.
/// <br /><br />
/// This converter can be used to control visibility of an element, e.g., button or textbox
/// from multiple input conditions, e.g. textbox is visible when either checkbox A or checkbox B
/// is checked.
/// </summary>
public class MultiBooleanOrVisibilityConverter : IMultiValueConverter
{
  public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
  {
    if (values is null)
    {
      throw new ArgumentNullException(nameof(values));
    }

    // If any binding is unresolved, the whole result is unset, so the target uses its fallback
    // instead of a partial answer.
    if (values.Any(o => o == DependencyProperty.UnsetValue))
      return DependencyProperty.UnsetValue;

    // OfType drops nulls, so a null entry also fails the length check and throws.
    bool[] boolValues = values.OfType<bool>().ToArray();
    bool notBool = values.Length != boolValues.Length;

    if (notBool)
    {
      throw new ArgumentException("Input values have an unexpected type.", nameof(values));
    }

    // An empty array gives Collapsed, since Any is false when there are no elements.
    return boolValues.Any(o => o) ? Visibility.Visible : Visibility.Collapsed;
  }

  public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
  {
    throw new NotSupportedException("MultiBooleanOrVisibilityConverter is OneWay converter.");
  }
}
