/*
 * Writes tab-separated text to a file: each field is written followed by a tab, and WriteEndLine
 * ends the row, optionally flushing it to disk. GetProbeExportFileName derives a .tsv file name
 * from a probe's recommended prefix.
 */
using System;
using System.IO;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence.Exporters.Writers
{
    internal sealed class TsvStreamFileWriter : IFileWriter
    {
        private const char FieldDelimiter = '\t';
        private const string ExportedFileExtension = "tsv";

        public static string GetProbeExportFileName(Probe referenceProbe)
        {
            if (referenceProbe == null)
                throw new ArgumentNullException(nameof(referenceProbe));

            // ChangeExtension replaces whatever follows the last dot in the prefix, so a prefix
            // "probe.1" becomes "probe.tsv".
            return Path.ChangeExtension(referenceProbe.GetRecommendedFilePrefix(), ExportedFileExtension);
        }
        
        private readonly bool _flushEveryLine;
        private bool _isDisposed;

        private readonly FileStream _fileStream;
        private readonly StreamWriter _streamWriter;

        public TsvStreamFileWriter(string filePath, bool flushEveryLine)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));
            _flushEveryLine = flushEveryLine;
            // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
            // processes open the file while it is being written.
            _fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            _streamWriter = new StreamWriter(_fileStream);
        }

        /// <summary>
        /// Every field, including the last one in a row, is followed by a tab, so each line ends
        /// with a tab before the newline.
        /// </summary>
        public void WriteField(string str)
        {
            _streamWriter.Write(str);
            _streamWriter.Write(FieldDelimiter);
        }

        public void WriteField(double? nullableDouble)
        {
            // A null value writes nothing instead of failing; numbers are formatted with the
            // current culture.
            _streamWriter.Write(nullableDouble);
            _streamWriter.Write(FieldDelimiter);
        }

        public void WriteField(bool boolValue)
        {
            _streamWriter.Write(boolValue);
            _streamWriter.Write(FieldDelimiter);
        }

        /// <summary>
        /// With per-line flushing, each line is pushed from the StreamWriter buffer through the
        /// FileStream to disk before the method returns.
        /// </summary>
        public void WriteEndLine()
        {
            _streamWriter.WriteLine();
            if (_flushEveryLine)
            {
                _streamWriter.Flush();
                _fileStream.Flush(flushToDisk: true);
            }
        }

        public void Dispose()
        {
            // Calls after the first Dispose do nothing.
            if (_isDisposed)
                return;

            _streamWriter.Dispose();
            _fileStream.Dispose();
            _isDisposed = true;
        }
    }
}
