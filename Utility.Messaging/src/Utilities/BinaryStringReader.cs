/*
 * Decodes bytes that a caller has placed in a fixed-size buffer back into text, optionally
 * stripping a trailing delimiter. The caller fills Buffer and sets Length to the number of valid
 * bytes before calling ReadText. ReadText decodes only that prefix and, when a delimiter is given,
 * passes the text to RemoveDelimiter, which accepts it only if the delimiter appears once, at the
 * very end.
 */
using System;
using JetBrains.Annotations;

namespace Utility.Messaging.Utilities
{
    public class BinaryStringReader
    {
        public byte[] Buffer { get; }

        public int Length { get; set; }

        public BinaryStringReader(int bufferSize)
        {
            Buffer = new byte[bufferSize];
        }

        public string ReadText(System.Text.Encoding encoding, string delimiter)
        {
            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            if (Length == 0)
                throw new ArgumentOutOfRangeException(nameof(Length), "Buffer does not contain any data.");

            string str = encoding.GetString(Buffer, 0, Length);

            if (delimiter == null)
                return str;

            return RemoveDelimiter(str, delimiter);
        }

        [Pure]
        public static string RemoveDelimiter(string str, string delimiter)
        {
            if (delimiter.Length == 0)
                throw new ArgumentException("Delimiter must not be a zero length string.");

            if (str.Length < delimiter.Length)
                throw new ArgumentException("Received string is too short to contain the specified delimiter.");

            int delimiterIndex = str.IndexOf(delimiter, StringComparison.Ordinal);

            if (delimiterIndex < 0)
                throw new ArgumentException("Received string does not contain the specified delimiter.");

            string value = str.Substring(startIndex: 0, delimiterIndex);

            // IndexOf returns the first match, so this check rejects text where the delimiter is
            // not solely at the end: "ab\n" with "\n" gives 2+1=3 and is accepted, while "a\nb\n"
            // gives 1+1, not 4, and is rejected.
            if (value.Length + delimiter.Length != str.Length)
                throw new ArgumentException("Received string contains more characters after the delimiter.");

            return value;
        }
    }
}
