using System;
using System.Globalization;
using CsvHelper;

namespace Privenex.Domain.Persistence.Utility
{
    internal class CultureAgnosticDoubleTypeConverter : ICsvConverter<double>
    {
        /// <summary>
        /// Commas become dots before parsing, so "1,5" and "1.5" both give 1.5. A value with a
        /// thousands separator such as "1,234.5" becomes "1.234.5", fails here and falls to the
        /// default converter.
        /// </summary>
        public double Read(CsvReader row, int index)
        {
            // NumberStyles.Float does not allow thousands separators.
            var text = row.GetString(index);
            var style = NumberStyles.Float;
            if(double.TryParse(text.Replace(',','.'),style,  CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }

            return row.Parse<double>(index);
        }

        public void Write(CsvWriter writer, double value) => writer.WriteField(value, default);
    }
}
