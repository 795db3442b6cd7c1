/*
 * One-way converter that turns an integer signal level from 1 to 5 into a brush, running from
 * orange-red at 1 to green at 5.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SyncApp.Converters;

[ValueConversion(typeof(bool), typeof(string))]
public class SignalStrengthToColorBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Only a boxed int matches here; long, double or a numeric string returns UnsetValue
        // rather than gray.
        if (value is not int state) return DependencyProperty.UnsetValue;

        // 0, negative numbers and anything above 5 all fall through to gray.
        return state switch
        {
            1 => Brushes.OrangeRed,
            2 => Brushes.DarkOrange,
            3 => Brushes.Goldenrod,
            4 => Brushes.YellowGreen,
            5 => Brushes.Green,
            _ => Brushes.Gray
        };
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
