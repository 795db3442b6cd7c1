/*
 * Converts float, double and decimal values to and from text with a fixed decimal separator, point
 * or comma, independent of the current culture. The three public NumberToString overloads forward
 * to one generic method. That method either uses a short format that trims trailing zeros or a
 * fixed 15-decimal format cut to a requested length. The parsing methods first turn every comma
 * into a point and then parse with the point provider, so both separators are accepted.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Utility.Messaging.Utilities
{
  public static class SimpleNumberFormatter
  {
    #region Constants

    private const NumberStyles SimpleNumberStyle = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;

    private const char DecimalSeparatorPoint = '.';
    private const char DecimalSeparatorComma = ',';

    private const char PositiveSignChar = '+';
    private const char NegativeSignChar = '-';

    /// <summary>
    /// Shows up to 15 decimals and drops trailing zeros and a bare separator: 1.5 becomes "1.5" and
    /// 2 becomes "2".
    /// </summary>
    private const string ShortDecimalNumberFormat = "0.###############";
    // ReSharper disable once IdentifierTypo
    private const string LongDecimalNumberFormat = "F15";

    /// <summary>
    /// Upper bound on the length a caller can request from the long format.
    /// </summary>
    public const int MaxLongDecimalNumberFormatLength = 17;

    #endregion

    #region FormatProvider

    /// <summary>
    /// A custom NumberFormatInfo keeps the separator and sign characters fixed whatever culture the
    /// thread runs under.
    /// </summary>
    private static readonly IFormatProvider DecimalPointFormatProvider = new NumberFormatInfo
    {
      NumberDecimalSeparator = DecimalSeparatorPoint.ToString(),
      PositiveSign = PositiveSignChar.ToString(),
      NegativeSign = NegativeSignChar.ToString()
    };

    private static readonly IFormatProvider DecimalCommaFormatProvider = new NumberFormatInfo
    {
      NumberDecimalSeparator = DecimalSeparatorComma.ToString(),
      PositiveSign = PositiveSignChar.ToString(),
      NegativeSign = NegativeSignChar.ToString()
    };

    #endregion

    #region Number

    // stringLength = 0 means to use default short decimal number format, otherwise use a 15 decimal format and truncate
    [PureAttribute]
    public static string NumberToString(float number, bool decimalPoint, int stringLength = 0)
    {
      return NumberToString<float>(number, decimalPoint, stringLength);
    }

    // stringLength = 0 means to use default short decimal number format, otherwise use a 15 decimal format and truncate
    [PureAttribute]
    public static string NumberToString(double number, bool decimalPoint, int stringLength = 0)
    {
      return NumberToString<double>(number, decimalPoint, stringLength);
    }

    // stringLength = 0 means to use default short decimal number format, otherwise use a 15 decimal format and truncate
    [PureAttribute]
    public static string NumberToString(decimal number, bool decimalPoint, int stringLength = 0)
    {
      return NumberToString<decimal>(number, decimalPoint, stringLength);
    }

    // stringLength = 0 means to use default short decimal number format, otherwise use a 15 decimal format and truncate
    [PureAttribute]
    private static string NumberToString<T>(T number, bool decimalPoint, int stringLength) where T : IFormattable
    {
      IFormatProvider provider = decimalPoint ? DecimalPointFormatProvider : DecimalCommaFormatProvider;

      // Zero or any negative length selects the short format.
      if (stringLength <= 0)
      {
        return number.ToString(ShortDecimalNumberFormat, provider);
      }

      string floatString = number.ToString(LongDecimalNumberFormat, provider);
      int separatorIndex = floatString.IndexOf(decimalPoint ? DecimalSeparatorPoint : DecimalSeparatorComma);
      // The length is capped at 17, the shortest F15 output (one integer digit, separator, 15
      // decimals), so Substring stays in range. It is also never below the separator index, so
      // integer digits are never cut. For 2.5 with length 4, "2.500000000000000" becomes "2.50";
      // for 12345.5 with length 3, the separator index 5 wins and the result is "12345" with no
      // separator.
      int maxLength = Math.Max(Math.Min(stringLength, MaxLongDecimalNumberFormatLength), separatorIndex);
      return floatString.Substring(0, maxLength);
    }

    [PureAttribute]
    public static float StringToFloat(string numberString)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      // Commas become points, so "1,5" and "1.5" both parse to 1.5. Text using both, such as
      // "1,000.5", becomes "1.000.5" and fails with a FormatException.
      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      return float.Parse(decimalPointString, DecimalPointFormatProvider);
    }

    [PureAttribute]
    public static double StringToDouble(string numberString)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      return double.Parse(decimalPointString, DecimalPointFormatProvider);
    }

    [PureAttribute]
    public static decimal StringToDecimal(string numberString)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      // decimal.Parse with only a provider uses the Number style, which rejects an exponent,
      // unlike the float and double Parse calls above.
      return decimal.Parse(decimalPointString, DecimalPointFormatProvider);
    }

    [PureAttribute]
    public static bool TryStringToFloat(string numberString, out float number)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      // SimpleNumberStyle allows no exponent and no thousands separator, so this is stricter than
      // StringToFloat: "1e3" parses there but returns false here.
      return float.TryParse(decimalPointString, SimpleNumberStyle, DecimalPointFormatProvider, out number);
    }

    [PureAttribute]
    public static bool TryStringToDouble(string numberString, out double number)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      return double.TryParse(decimalPointString, SimpleNumberStyle, DecimalPointFormatProvider, out number);
    }

    [PureAttribute]
    public static bool TryStringToDecimal(string numberString, out decimal number)
    {
      if (numberString == null)
        throw new ArgumentNullException(nameof(numberString));

      string decimalPointString = numberString.Replace(DecimalSeparatorComma, DecimalSeparatorPoint);
      return decimal.TryParse(decimalPointString, SimpleNumberStyle, DecimalPointFormatProvider, out number);
    }

    [PureAttribute]
    public static float? TryStringToFloat(string numberString)
    {
      // A null string still throws ArgumentNullException through the out overload; only unparsable
      // text yields null.
      return TryStringToFloat(numberString, out var number) ? number : null;
    }

    [PureAttribute]
    public static double? TryStringToDouble(string numberString)
    {
      return TryStringToDouble(numberString, out var number) ? number : null;
    }

    [PureAttribute]
    public static decimal? TryStringToDecimal(string numberString)
    {
      return TryStringToDecimal(numberString, out var number) ? number : null;
    }

    #endregion
  }
}
