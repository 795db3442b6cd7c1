/*
 * WPF value converter that shows a bool as one of two strings that can be set from XAML; it only
 * converts one way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SyncApp.Converters;

[ValueConversion(typeof(bool), typeof(string))]
public class BooleanToStringConverter : IValueConverter
{
    /// <summary>
    /// Unless XAML sets these properties, the literal default text is what appears on screen.
    /// </summary>
    public string TrueString { get; set; } = "TrueString";
    public string FalseString { get; set; } = "FalseString";

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Null or any non-bool value returns UnsetValue, so the binding falls back to its
        // FallbackValue.
        if (value is not bool state) return DependencyProperty.UnsetValue;

        return (state == false) ? FalseString : TrueString;
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
