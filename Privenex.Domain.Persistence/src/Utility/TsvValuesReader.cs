/*
 * Reads a tab-separated value file whose first column is "Frame Id" into a map from frame id to
 * nullable doubles. The file is opened in the constructor, and callers must call ReadValuesHeader
 * once and then ReadAllValues; _valueCount enforces that order by staying -1 until the header is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using CsvHelper;
using CsvHelper.Configuration;

using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence.Utility
{
    internal sealed class TsvValuesReader : ITsvValuesReader
    {
        private readonly StreamReader _stream;
        private readonly CsvReader _csv;

        private bool HeaderRead => _valueCount >= 0;
        /// <summary>
        /// Holds -1 until the header is read; afterwards it holds the number of value columns after
        /// "Frame Id".
        /// </summary>
        private int _valueCount = -1;

        public TsvValuesReader(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            _stream = new StreamReader(filePath);

            try
            {
                _csv = new CsvReader(_stream);
                SetTsvReaderConfig(_csv.Configuration);
            }
            catch (Exception)
            {
                // If CsvReader setup throws, no instance exists to dispose, so the already opened
                // stream is released before rethrowing.
                _stream.Dispose();
                throw;
            }
        }

        public string[] ReadValuesHeader()
        {
            if (HeaderRead)
                throw new InvalidOperationException("Header has already been read.");

            _csv.Read();
            _csv.ReadHeader();

            var headerRecord = _csv.Context.HeaderRecord;

            if (headerRecord.Length == 0)
                throw new FileLoadException("Specified input data file does not contain any header.");

            if (headerRecord[0] != "Frame Id")
                throw new FileLoadException("Specified input data file does not contain Frame Id header field at the first position.");

            // Example: header "Frame Id", "A", "B" returns ["A", "B"] and sets _valueCount to 2.
            var valueNames = new string[headerRecord.Length - 1];

            Array.Copy(headerRecord, 1, valueNames, 0, valueNames.Length);
            _valueCount = valueNames.Length;

            return valueNames;
        }

        public Dictionary<long, double?[]> ReadAllValues()
        {
            if (!HeaderRead)
                throw new InvalidOperationException("Header has not been read.");

            var dictionary = new Dictionary<long, double?[]>();

            // Rows are read from the current position to the end, so a second call returns an
            // empty map.
            while (_csv.Read())
            {
                var frameId = _csv.GetField<long>(0);

                var values = new double?[_valueCount];

                for (int i = 0; i < _valueCount; ++i)
                {
                    values[i] = _csv.GetField<double?>(i + 1);
                }

                // Add throws ArgumentException on a repeated frame id.
                dictionary.Add(frameId, values);
            }

            return dictionary;
        }

        private static void SetTsvReaderConfig(IReaderConfiguration config)
        {
            config.TypeConverterCache.AddConverter<double>(new CultureAgnosticDoubleTypeConverter());

            // Use tab as the field delimiter
            config.Delimiter = TsvDataFile.FieldDelimiter;
            config.CultureInfo = CultureInfo.InvariantCulture;
        }

        #region * IDisposable implementation

        public void Dispose()
        {
            // The reader is disposed before the stream it reads from.
            _csv.Dispose();
            _stream.Dispose();
        }

        #endregion
    }
}
