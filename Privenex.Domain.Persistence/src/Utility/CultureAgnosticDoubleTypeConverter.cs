/*
 * Parses CSV number fields so that either a comma or a dot works as the decimal separator, and
 * falls back to CsvHelper's default conversion when that parse fails.
 */
using System;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace Privenex.Domain.Persistence.Utility
{
    internal class CultureAgnosticDoubleTypeConverter : DefaultTypeConverter
    {
        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            var style = memberMapData.TypeConverterOptions.NumberStyle ?? NumberStyles.Float;
            // Commas become dots before an invariant parse, so "3,5" reads as 3.5, while "1,234.5"
            // turns into "1.234.5", fails, and goes to the base converter.
            if(double.TryParse(text.Replace(',','.'),style,  CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }

            return base.ConvertFromString(text, row, memberMapData);
        }
    }
}
