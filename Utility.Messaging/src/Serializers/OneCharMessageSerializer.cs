/*
 * Reads a text stream in which some messages are single characters with no delimiter and the rest
 * are lines. Each character read is checked against the known set. A known character is mapped on
 * its own. Any other character starts a longer message: the rest is read up to the line end and
 * mapped with that first character in front. Writes send the mapped text with no delimiter
 * appended, unlike the base TextMessageSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utils.Common;

namespace Utility.Messaging.Serializers
{
    public class OneCharMessageSerializer : TextMessageSerializer
    {
        private readonly IReadOnlyList<char> _knownOneCharMessages;
        private readonly char[] _oneCharReadBuffer = new char[1];

        public OneCharMessageSerializer(IEnumerable<char> knownOneCharMessages,
                                        Stream stream,
                                        ITextMessageMapper messageMapper)
            : base(stream, messageMapper)
        {
            if (knownOneCharMessages == null)
                throw new ArgumentNullException("knownOneCharMessages");

            var chars = new List<char>(knownOneCharMessages);

            // Whitespace can't be a known message while whitespace messages are ignored.
            // TextConfig is already available because the base constructor has run.
            if (TextConfig.IgnoreWhiteSpaceMessages)
                if(chars.Any(char.IsWhiteSpace))
                    throw new ArgumentException("Serializer is configured to ignore whitespace messages, but one of supplied known one char message is a whitespace character.");

            // The chars are copied, so later changes to the caller's sequence have no effect.
            _knownOneCharMessages = chars;
        }
        
        public override async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();

            using (var locker = ReadLock.TryAcquireWithUnLocker())
            {
                if (locker == null)
                    throw new InvalidOperationException("Data is already being read.");

                int nRead;

                // Reads one char at a time. A return of 0 means end of stream, and the loop then
                // ends with null.
                while ((nRead = await Reader.ReadAsync(_oneCharReadBuffer, 0, 1).ConfigureAwait(false)) > 0)
                {
                    char oneChar = _oneCharReadBuffer[0];

                    if (TryMapKnownCharToMessage(oneChar, out SerializationMessage message))
                    {
                        // A known char that the mapper maps to null is dropped, and reading goes
                        // on with the next char.
                        if (message == null)
                            continue;

                        return message;
                    }

                    // For example, with the known set {'A'} and input B12 followed by a line feed,
                    // 'B' is read first, this line gives "12", and "B12" is mapped.
                    string line = await Reader.ReadLineAsync().ConfigureAwait(false);

                    // If the stream ends right after an unknown char, the read ends with null and
                    // that char is dropped.
                    if (line == null)
                        return null;

                    Log?.Debug($"Received rest of the text: {line}");

                    message = MessageMapper.MapStringToMessage(oneChar + line);

                    // An unmapped line is discarded, and the loop reads the next char.
                    if (message != null)
                        return message;
                }

                return null;
            }
        }

        /// <summary>
        /// Same steps as ReadAsync, but blocking; Read returns -1 at end of stream, which ends the
        /// loop.
        /// </summary>
        protected override SerializationMessage ReadInternal()
		{
            int nRead;

            while ((nRead = Reader.Read()) >= 0)
            {
                var oneChar = (char) nRead;

                if (TryMapKnownCharToMessage(oneChar, out SerializationMessage message))
                {
                    if (message == null)
                        continue;

                    return message;
                }

                string line = Reader.ReadLine();

                if (line == null)
                    return null;

                Log?.Debug($"Received rest of the text: {line}");

                message = MessageMapper.MapStringToMessage(oneChar + line);

                if (message != null)
                    return message;
            }

            return null;
        }

		[Pure]
        private bool TryMapKnownCharToMessage(char oneChar, out SerializationMessage serializationMessage)
		{
            Log?.Debug($"Received char: {oneChar}");

            if (_knownOneCharMessages.Contains(oneChar))
            {
                serializationMessage = MessageMapper.MapStringToMessage(oneChar.ToString());
                return true;
            }

            serializationMessage = null;
		    return false;
		}

        public override async Task WriteAsync(SerializationMessage message)
        {
            CheckNotDisposed();

            // Waits on the same AsyncLock that Write uses, so synchronous and asynchronous writes
            // never interleave.
            using (await WriteLock.LockAsync().ConfigureAwait(false))
            {
                string text = TryMapMessageToText(message);

                if (text == null)
                    return;
                
                await Writer.WriteAsync(text).ConfigureAwait(false);
            }
        }

        protected override void WriteInternal(SerializationMessage message)
		{
			string text = TryMapMessageToText(message);

            if (text == null)
                return;

            Writer.Write(text);
        }
	}
}
