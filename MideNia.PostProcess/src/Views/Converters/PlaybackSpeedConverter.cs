/*
 * Turns a double playback speed into a multiplier label for one-way binding, and passes any
 * non-double value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MideNia.PostProcess.Views.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class PlaybackSpeedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double speed;
            if (value is double)
            {
                speed = (double)value;
            }
            else
            {
                return value;
            }

            if (speed >= 1)
            {
                long whole = (long)Math.Round(speed);
                return $"{whole}×";
            }
            
            // Below 1 the rounded reciprocal is shown, so 0.25 gives 4 and the label "1/4×".
            long n = (long)Math.Round(1 / speed);
            long denominator = RoundDenominator(n);

            return $"1/{denominator}×";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        /// <summary>
        /// Keeps two significant digits above 100: for 1234 the divisor is 10^(3-1)=100, 12.34
        /// rounds to 12, giving 1200.
        /// </summary>
        private static long RoundDenominator(long n)
        {
            if (n <= 100)
            {
                return n;
            }

            double divisor = Math.Pow(10, Math.Floor(Math.Log10(n)) - 1);
            return (long)(Math.Round(n / divisor) * divisor);
        }
    }
}
