/*
 * One-way converter that turns an integer signal level into its descriptive text from the Strings
 * resources.
 */
using SyncApp.Resources;
using System;
using System.Windows;
using System.Windows.Data;

namespace SyncApp.Converters;

[ValueConversion(typeof(bool), typeof(string))]
public class SignalStrengthToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not int state) return DependencyProperty.UnsetValue;

        // The culture argument is not used. Values outside 1 to 5 return the PoorOrOutOfSync text,
        // which lines up with the gray brush and outline icon used by the other signal converters.
        return state switch
        {
            1 => Strings.Weak,
            2 => Strings.Fair,
            3 => Strings.Good,
            4 => Strings.VeryGood,
            5 => Strings.Excellent,
            _ => Strings.PoorOrOutOfSync
        };
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
