/*
 * One-way converter that shows or collapses an element depending on whether a bound width reaches
 * Threshold.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SyncApp.Converters;

public class WidthToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Threshold defaults to 0, so any non-negative width counts as reaching it unless XAML sets a
    /// value.
    /// </summary>
    public double Threshold { get; set; }
    public bool Inverse { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not double width)
            return DependencyProperty.UnsetValue;

        // With Threshold 600, a width of 600 is Visible normally and Collapsed with Inverse, and
        // 599 is the reverse. A normal converter and an Inverse converter with the same threshold
        // therefore always show exactly one of their two elements.
        bool condition = Inverse ? width < Threshold : width >= Threshold;
        return condition ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
