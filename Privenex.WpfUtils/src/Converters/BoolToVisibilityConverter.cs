using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Privenex.WpfUtils.Converters;

/// <summary>
/// Represents a converter that converts between a boolean value and a <see cref="Visibility"/> value.
/// </summary>
[ValueConversion(typeof(bool), typeof(Visibility))]
public sealed class BoolToVisibilityConverter : IValueConverter
{
  /// <summary>
  /// Gets or sets the <see cref="Visibility"/> value to convert <see langword="true" /> to.
  /// </summary>
  /// <remarks>
  /// The default value is <see cref="Visibility.Visible"/>.
  /// </remarks>
  public Visibility TrueValue { get; set; } = Visibility.Visible;

  /// <summary>
  /// Gets or sets the <see cref="Visibility"/> value to convert <see langword="false" /> to.
  /// </summary>
  /// <remarks>
  /// The default value is <see cref="Visibility.Collapsed"/>.
  /// </remarks>
  public Visibility FalseValue { get; set; } = Visibility.Collapsed;

  /// <summary>
  /// Converts a boolean value to a <see cref="Visibility"/> value.
  /// </summary>
  /// <remarks>
  /// Conversion works with the <see cref="TrueValue"/> and
  /// <see cref="FalseValue"/> properties to convert accordingly.
  /// </remarks>
  /// <param name="value">The value to convert.</param>
  /// <param name="targetType">This parameter is ignored and may be <see langword="null"/>.</param>
  /// <param name="parameter">This parameter is ignored and may be <see langword="null"/>.</param>
  /// <param name="culture">The culture to use in the converter.</param>
  /// <returns>
  /// Returns the <see cref="TrueValue"/> property when <paramref name="value"/> is <see langword="true"/>
  /// and <see cref="FalseValue"/> when <paramref name="value"/> is <see langword="false"/>.
  /// </returns>
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Null or non-bool input gives null rather than FalseValue. This class is not a
    // MarkupExtension, so XAML must declare it as an object or resource to set TrueValue and
    // FalseValue.
    if (value is not bool boolean) return null;
    // With FalseValue set to Hidden, false keeps the element's layout space, while Collapsed gives
    // it up.
    return boolean ? TrueValue : FalseValue;
  }

  /// <summary>
  /// Converts a <see cref="Visibility"/> value to a boolean value.
  /// </summary>
  /// <remarks>
  /// Conversion works with the <see cref="TrueValue"/> and
  /// <see cref="FalseValue"/> properties to convert accordingly.
  /// Values other than the <see cref="TrueValue"/> and the
  /// <see cref="FalseValue"/> properties are not converted and just
  /// returned, regardless of <paramref name="targetType"/>
  /// </remarks>
  /// <param name="value">The value to convert.</param>
  /// <param name="targetType">This parameter is ignored and may be <see langword="null"/>.</param>
  /// <param name="parameter">This parameter is ignored and may be <see langword="null"/>.</param>
  /// <param name="culture">The culture to use in the converter.</param>
  /// <returns>
  /// Returns <see langword="true"/> when <paramref name="value"/> equals the <see cref="TrueValue"/> property,
  /// <see langword="false"/> when <paramref name="value"/> equals the <see cref="FalseValue"/> property,
  /// and if nothing matches it returns <see langword="null"/>.
  /// </returns>
  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // TrueValue is tested first, so if both properties hold the same Visibility, that value
    // converts back to true. Values of another type match neither property.
    if (object.Equals(value, TrueValue)) return true;
    if (object.Equals(value, FalseValue)) return false;
    return null;
  }
}
