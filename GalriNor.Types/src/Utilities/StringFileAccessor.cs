/*
 * Reads and writes whole text files asynchronously through StreamReader and StreamWriter. Both
 * methods reject a null, empty or whitespace-only filename before touching the file system, and
 * the writer also rejects null text.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace GalriNor.Types.Utilities
{
    /// <summary>
    /// Access file contents as strings.
    /// </summary>
    public static class StringFileAccessor
    {
        public static async Task<string> ReadAsync(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentException("Must not be null, empty or whitespace.", nameof(filename));
            }

            // A file that does not exist makes StreamReader throw here, before any read starts.
            using var stream = new StreamReader(filename);
            return await stream.ReadToEndAsync().ConfigureAwait(false);
        }

        public static async Task WriteAsync(string text, string filename)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentException("Must not be null, empty or whitespace.", nameof(filename));
            }

            // Passing false for append creates or truncates the file, so the text replaces any
            // previous content.
            using var stream = new StreamWriter(filename, false);
            await stream.WriteAsync(text).ConfigureAwait(false);
        }
    }
}
