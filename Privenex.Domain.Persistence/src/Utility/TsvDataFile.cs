/*
 * Reads and writes lists of records of type T as tab-separated text through CsvHelper, with the
 * column layout given by the class map TMap. Each reader and writer gets a tab delimiter, the
 * culture-agnostic double converter and TMap before use. Writing formats with the CultureInfo
 * property, which defaults to the current culture, while reading always parses with the invariant
 * culture. Each file-based method opens the file, delegates to its TextReader or TextWriter
 * counterpart and closes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using CsvHelper;
using CsvHelper.Configuration;

namespace Privenex.Domain.Persistence.Utility
{
    public class TsvDataFile
    {
        public const string FieldDelimiter = "\t";

        protected const string FileExtension = "tsv";

        /// <summary>
        /// Path.ChangeExtension replaces or appends the extension: "run1.txt" and "run1" both
        /// become "run1.tsv" for extension "tsv".
        /// </summary>
        protected static string GetTsvFilePath(string directory, string filename, string extension)
        {
            return Path.Combine(directory, Path.ChangeExtension(filename, extension));
        }
    }

    public class TsvDataFile<T, TMap> : TsvDataFile where TMap : ClassMap<T>
    {
        /// <summary>
        /// Used only when writing; reading ignores it.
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

            using (var csv = new CsvWriter(writer))
            {
                // The configuration must be in place before WriteRecords, which writes the header
                // and rows from TMap.
                SetTsvWriterConfig(csv.Configuration);
                csv.WriteRecords(records);
            }
        }

        /// <summary>
        /// The StreamWriter creates the file or overwrites an existing one.
        /// </summary>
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

            using (var csv = new CsvReader(reader))
            {
                SetTsvReaderConfig(csv.Configuration);
                // GetRecords reads lazily, so ToList must run inside the using block, before the
                // reader is disposed.
                return csv.GetRecords<T>().ToList();
            }
        }

        public Dictionary<TKey, T> ReadAllToDictionary<TKey>(TextReader reader, Func<T, TKey> keyGetter)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (keyGetter == null)
                throw new ArgumentNullException(nameof(keyGetter));

            using (var csv = new CsvReader(reader))
            {
                SetTsvReaderConfig(csv.Configuration);
                // ToDictionary throws ArgumentException when two records give the same key.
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

        private void SetTsvWriterConfig(IWriterConfiguration config)
        {
            config.TypeConverterCache.AddConverter<double>(new CultureAgnosticDoubleTypeConverter());

            // Use tab as the field delimiter
            config.Delimiter = FieldDelimiter;

            config.CultureInfo = CultureInfo;

            config.RegisterClassMap<TMap>();
        }

        private static void SetTsvReaderConfig(IReaderConfiguration config)
        {
            config.TypeConverterCache.AddConverter<double>(new CultureAgnosticDoubleTypeConverter());

            // Use tab as the field delimiter
            config.Delimiter = FieldDelimiter;

            config.CultureInfo = CultureInfo.InvariantCulture;

            config.RegisterClassMap<TMap>();
        }
    }
}
