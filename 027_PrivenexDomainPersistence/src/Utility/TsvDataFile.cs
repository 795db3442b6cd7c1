using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using CsvHelper;

namespace Privenex.Domain.Persistence.Utility
{
    /// <summary>
    /// Shared constants for tab-separated files; the extension is stored without a dot.
    /// </summary>
    public class TsvDataFile
    {
        public const string FieldDelimiter = "\t";

        protected const string FileExtension = "tsv";

        protected static string GetTsvFilePath(string directory, string filename, string extension)
        {
            // ChangeExtension replaces any extension already on the file name, so "data.txt"
            // becomes "data.tsv".
            return Path.Combine(directory, Path.ChangeExtension(filename, extension));
        }
    }

    /// <summary>
    /// Reads and writes whole tables of T, mapping columns through TMap.
    /// </summary>
    public class TsvDataFile<T, TMap> : TsvDataFile where TMap : CsvRecordMapper<T>
    {
        /// <summary>
        /// Affects writing only; reading always uses the invariant culture, so a file written under
        /// another culture may not read back.
        /// </summary>
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        public string GetTsvFilePath(string directory, string filename)
        {
            return GetTsvFilePath(directory, filename, FileExtension);
        }

        public void WriteAll(IEnumerable<T> records, TextWriter writer)
        {
            if (records == null)
                throw new ArgumentNullException(nameof(records));

            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Disposing the CsvWriter flushes it; it may also dispose the caller's writer,
            // depending on the CsvHelper version.
            using (var csv = CsvWriter.Create(writer, new CsvWriterOptions { Separator = FieldDelimiter[0], FormatProvider = CultureInfo }))
            {
                csv.WriteRecords(records);
            }
        }

        public void WriteAllToFile(IEnumerable<T> records, string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            using (var writer = new StreamWriter(filePath))
            {
                WriteAll(records, writer);
            }
        }

        public List<T> ReadAll(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            using (var csv = CsvReader.Create(reader, TsvReaderOptions))
            {
                RegisterMapper();
                return csv.GetRecords<T>().ToList();
            }
        }

        public Dictionary<TKey, T> ReadAllToDictionary<TKey>(TextReader reader, Func<T, TKey> keyGetter)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (keyGetter == null)
                throw new ArgumentNullException(nameof(keyGetter));

            using (var csv = CsvReader.Create(reader, TsvReaderOptions))
            {
                RegisterMapper();
                // ToDictionary throws on a duplicate key, so every row must give a distinct key.
                return csv.GetRecords<T>().ToDictionary(keyGetter, r => r);
            }
        }

        public Dictionary<TKey, T> ReadAllToDictionaryFromFile<TKey>(string filePath, Func<T, TKey> keyGetter)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            using (var reader = new StreamReader(filePath))
            {
                return ReadAllToDictionary(reader, keyGetter);
            }
        }

        public List<T> ReadAllFromFile(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            using (var reader = new StreamReader(filePath))
            {
                return ReadAll(reader);
            }
        }

        // Use tab as the field delimiter
        private static readonly CsvReaderOptions TsvReaderOptions = new CsvReaderOptions
            { Separator = FieldDelimiter[0], FormatProvider = CultureInfo.InvariantCulture };

        /// <summary>
        /// Records are read through TMap, which finds its columns in the reader's header.
        /// </summary>
        private static void RegisterMapper()
        {
            CsvRecordMapper.Register<T>(csv => (TMap)Activator.CreateInstance(typeof(TMap), csv));
        }
    }
}
