/*
 * One-way WPF converter that shows an element only when the bound enum value equals the enum given
 * as ConverterParameter.
 */
using System.Windows.Data;
using System.Windows;
using System;

namespace SyncApp.Converters;

public class EnumToVisibilityConverter : IValueConverter
{
    private const Visibility TrueValue = Visibility.Visible;

    private const Visibility FalseValue = Visibility.Collapsed;

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The parameter must be an actual enum value, for example from x:Static; a plain string
        // parameter gives UnsetValue.
        if (parameter is not Enum param)
        {
            return DependencyProperty.UnsetValue;
        }

        // A null or non-enum bound value collapses the element instead of leaving the binding
        // unset.
        if (value is not Enum enumValue)
        {
            return FalseValue;
        }

        //Verify that the types are same
        if (enumValue.GetType() != param.GetType())
        {
            return DependencyProperty.UnsetValue;
        }

        // Equals compares the boxed enums by value; with parameter Mode.B, a value of Mode.B gives
        // Visible and a value of Mode.A gives Collapsed.
        return Equals(enumValue, param) ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
