/*
 * Encodes a message, with an optional delimiter appended, into a fixed-size buffer and records the
 * byte count in Length; BinaryStringReader turns such bytes back into text.
 */
using System;

namespace Utility.Messaging.Utilities
{
    public class BinaryStringWriter
    {
        public byte[] Buffer { get; }

        public int Length { get; private set; }

        public BinaryStringWriter(int bufferSize)
        {
            Buffer = new byte[bufferSize];
        }

        public void WriteText(string message, System.Text.Encoding encoding, string delimiter)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (encoding == null)
                throw new ArgumentNullException(nameof(encoding));

            if (delimiter != null)
                message += delimiter;

            // Encoding always starts at index 0 and overwrites earlier content, and
            // Encoding.GetBytes throws if the encoded bytes do not fit in Buffer.
            Length = encoding.GetBytes(message, 0, message.Length, Buffer, 0);
        }
    }
}
