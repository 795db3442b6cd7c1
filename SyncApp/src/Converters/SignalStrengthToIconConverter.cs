/*
 * One-way converter that maps an integer signal level onto a Material Design cellular signal icon.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SyncApp.Converters;

[ValueConversion(typeof(bool), typeof(string))]
public class SignalStrengthToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is not int state) return DependencyProperty.UnsetValue;

        // Five levels collapse into three icons: 1 or 2 gives SignalCellular1, 3 gives
        // SignalCellular2, and 4 or 5 gives SignalCellular3. Any other int, such as 0 or 6, gives
        // the outline icon, which matches the gray brush from the color converter.
        return state switch
        {
            1 or 2 => MaterialDesignThemes.Wpf.PackIconKind.SignalCellular1,
            3 => MaterialDesignThemes.Wpf.PackIconKind.SignalCellular2,
            4 or 5 => MaterialDesignThemes.Wpf.PackIconKind.SignalCellular3,
            _ => MaterialDesignThemes.Wpf.PackIconKind.SignalCellularOutline
        };
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
