/*
 * Writes per-frame rows of nullable doubles to a tab-separated file: a header with "Frame Id",
 * "Time [s]" and the value names, then one row per call with frame id, timestamp and values.
 * WriteValuesHeader must be called exactly once before any WriteValues. With flushEveryLine set,
 * each line is flushed as soon as it is written.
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
    internal sealed class TsvValuesWriter : ITsvValuesWriter
    {
        private readonly FileStream _fileStream;
        private readonly StreamWriter _streamWriter;
        private readonly CsvWriter _csv;
        private readonly bool _flushEveryLine;

        private bool _headerWritten;

        public TsvValuesWriter(string filePath, string decimalSeparator, bool flushEveryLine)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            _flushEveryLine = flushEveryLine;

            // FileMode.Create truncates an existing file; FileShare.ReadWrite lets other readers
            // open it while it is being written.
            _fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            _streamWriter = new StreamWriter(_fileStream);

            try
            {
                _csv = new CsvWriter(_streamWriter);
                SetTsvWriterConfig(_csv.Configuration, decimalSeparator);
            }
            catch (Exception)
            {
                _streamWriter.Dispose();
                _fileStream.Dispose();
                throw;
            }
        }

        public void WriteValuesHeader(IEnumerable<string> valueNames)
        {
            if (_headerWritten)
                throw new InvalidOperationException("Header has already been written.");

            if (valueNames == null)
                throw new ArgumentNullException(nameof(valueNames));

            _csv.WriteField("Frame Id");
            _csv.WriteField("Time [s]");

            foreach (var valueName in valueNames)
            {
                _csv.WriteField(valueName);
            }

            _csv.NextRecord();

            // The header is flushed only as far as the operating system; rows are also forced to
            // disk.
            if (_flushEveryLine)
                _streamWriter.Flush();

            _headerWritten = true;
        }

        public void WriteValues(long frameId, double timeStampSec, IEnumerable<double?> values)
        {
            if (!_headerWritten)
                throw new InvalidOperationException("Header has not been written.");

            if (values == null)
                throw new ArgumentNullException(nameof(values));

            WriteValuesInternal(frameId, values, timeStampSec);
        }

        /// <summary>
        /// A null timestamp omits the time column; WriteValues always supplies one.
        /// </summary>
        private void WriteValuesInternal(long frameId, IEnumerable<double?> values, double? timeStampSec = null)
        {
            _csv.WriteField(frameId);

            if (timeStampSec != null)
                _csv.WriteField(timeStampSec);

            foreach (var value in values)
            {
                _csv.WriteField(value);
            }

            _csv.NextRecord();

            if (_flushEveryLine)
            {
                _streamWriter.Flush();
                // Flush(true) also asks the operating system to write its buffers to disk, so
                // written rows are stored even if the process ends abruptly.
                _fileStream.Flush(true);
            }
        }

        private static void SetTsvWriterConfig(IWriterConfiguration config, string decimalSeparator)
        {
            config.TypeConverterCache.AddConverter<double>(new CultureAgnosticDoubleTypeConverter());

            // Use tab as the field delimiter
            config.Delimiter = TsvDataFile.FieldDelimiter;

            if (!string.IsNullOrEmpty(decimalSeparator))
            {
                // The culture is cloned because the configured instance can be read-only; changing
                // the copy leaves other users of that culture unaffected. An empty or null
                // separator keeps the configured culture.
                var culture = (CultureInfo)config.CultureInfo.Clone();
                culture.NumberFormat.NumberDecimalSeparator = decimalSeparator;
                config.CultureInfo = culture;
            }
        }

        #region * IDisposable implementation

        public void Dispose()
        {
            // Disposed from the outermost wrapper inward, so CsvWriter and StreamWriter flush
            // their buffers into the file stream before it closes.
            _csv.Dispose();
            _streamWriter.Dispose();
            _fileStream.Dispose();
        }

        #endregion
    }
}
