/*
 * Serializes messages as delimited text over a stream, through a StreamReader and a StreamWriter
 * that share it and use the configured encoding. Reads take whole lines or, in exclamation-mark
 * mode, the text up to each '!', and skip any text the mapper rejects. Writes append the delimiter
 * through the writer's NewLine. ReadAsync and WriteAsync take the same locks as the synchronous
 * Read and Write.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;
using Utils.Common;
using Utils.Logger;

namespace Utility.Messaging.Serializers
{
	public class TextMessageSerializer : TextMessageSerializerBase, IMessageSerializerAsync
	{
	    protected TextReader Reader { get; }

		protected TextWriter Writer { get; }

        public TextMessageSerializer(Stream stream, ITextMessageMapper messageMapper)
			: base(messageMapper)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            Reader = new StreamReader(stream, TextConfig.TextEncoding);

            // NewLine is fixed here from the delimiter; with CarriageReturnLineFeed,
            // WriteLine("PING") sends PING followed by CR and LF. A later change to
            // TextConfig.MessageDelimiter changes how reads split text but not what writes append.
            // AutoFlush pushes each write to the stream at once.
            Writer = new StreamWriter(stream, TextConfig.TextEncoding)
            {
                AutoFlush = true,
                NewLine = TextConfig.GetTextMessageDelimiterAsString()
            };
        }
        
        public virtual async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();

            using (var locker = ReadLock.TryAcquireWithUnLocker())
            {
                if (locker == null)
                    throw new InvalidOperationException("Data is already being read.");
                
                while (true)
				{
                    // The exclamation-mark path reads synchronously, even inside this async
                    // method.
                    string line = IsReadUpToExclamationMark ? ReadUpToExclamationMark() : await Reader.ReadLineAsync().ConfigureAwait(false);

					// A null line at end of stream maps as true with a null message, so the loop
					// ends and the read returns null.
					if (TryMapTextToMessage(line, out SerializationMessage message))
                        return message;

                    Log?.Info($"Received text '{line}' did not map to any known message, waiting for another one.");
                }

            }
        }

        protected override SerializationMessage ReadInternal()
        {
            while (true)
            {
				string line = IsReadUpToExclamationMark ? ReadUpToExclamationMark() : Reader.ReadLine();

                if (TryMapTextToMessage(line, out SerializationMessage message))
                    return message;

                Log?.Info($"Received text '{line}' did not map to any known message, waiting for another one.");
            }
        }

        // ReadLine ends a message at CR, LF or CRLF; the exclamation mark is read up to itself, and
        // line breaks sent after it are dropped from the next message.
        private bool IsReadUpToExclamationMark => TextConfig.MessageDelimiter == TextMessageDelimiter.ExclamationMark;

        private string ReadUpToExclamationMark()
        {
            var text = new System.Text.StringBuilder();
            int c;
            while ((c = Reader.Read()) >= 0 && c != '!')
                text.Append((char)c);
            // Returns null only when the stream ended before anything was read. For example, input
            // AB!C returns AB, and the next call returns C once the stream ends.
            return c < 0 && text.Length == 0 ? null : text.ToString().TrimStart('\r', '\n');
        }

        public virtual async Task WriteAsync(SerializationMessage message)
        {
            CheckNotDisposed();

            using (await WriteLock.LockAsync().ConfigureAwait(false))
            {
                string text = TryMapMessageToText(message);

                if (text == null)
                    return;

                await Writer.WriteLineAsync(text).ConfigureAwait(false);
            }
		}

		protected override void WriteInternal(SerializationMessage message)
		{
			string text = TryMapMessageToText(message);

            if (text == null)
                return;

            Writer.WriteLine(text);
		}

		protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Both wrap the same stream. The writer is disposed first, which flushes it and
                // closes the stream, and then the reader is disposed.
                SerializerHelper.DisposeIoObjectSafely(Writer, Log);
                SerializerHelper.DisposeIoObjectSafely(Reader, Log);
            }

            base.Dispose(disposing);
        }
    }
}
