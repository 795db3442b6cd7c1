using Utils.Wpf.Ui.Controls;

namespace MideNia.Common.Controls.Views;

/// <summary>
/// Элемент управления, позволяющий ввести правильное нечетное число
/// </summary>
public class OddNumericUpDown : NumericUpDown
{
    /// <summary>
    /// Конструктор <see cref="OddNumericUpDown"/>
    /// </summary>
    public OddNumericUpDown()
    {
        DecimalPlaces = 0;
        // A step of 2 keeps an odd value odd when stepped; CoerceValue handles typed values.
        Increment = 2;
        MinValue = 1;
    }

    /// <inheritdoc />
    protected override decimal CoerceValue(decimal newValue, decimal oldValue)
    {
        // Values should be unsigned integral
        var intValue = (int)newValue;
        var oldIntValue = (int)oldValue;

        // Negative values give remainder -1 or 0 and land here as well, so they end up at least 1
        // below.
        if (intValue % 2 != 1) //If the value is even
        {
            // Boosting the value (for the corect value rounding) makes
            // sense only when a new value is larger than an old one.
            // In such a case it is necessary to make the new value
            // odd by increasing it.
            if (oldIntValue < intValue)
                intValue = (intValue / 2) * 2 + 1;
            // In any other cases it is necessary to obtain the nearest 
            // smaller odd value 
            else
                intValue = (intValue / 2) * 2 - 1;
        }

        // Values should be non-negative
        if (intValue <= 0)
            intValue = 1;

        // Fractions are truncated and the result is odd and at least 1. From 3, 4 gives 5; from 5,
        // 4 gives 3; 0 gives 1.
        return intValue;
    }
}
