/*
 * Splits an unframed character stream into fixed-width decimal numbers and passes each one to the
 * message mapper. For example, with three digits before the dot and two after, it produces
 * "123.45". The async and sync reads both feed one character at a time into AppendNewCharacter.
 * That method keeps a rolling window of the last characters before the dot, then completes once
 * enough characters follow it. The builder and dot flag persist between calls, so a number cut off
 * by end of stream is continued on the next read.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.ZP500N
{
    /// <inheritdoc cref="TextMessageSerializer" />
    /// <summary>Reads messages from a data file with positive double values and stores them.</summary>
    public class Zp500NMessageSerializer : TextMessageSerializer
    {
        private const char DecimalDot = '.';

        private readonly int _numbersBeforeDot;
        private readonly int _numbersAfterDot;

        /// <summary>
        /// Reused by every async read, so no buffer is allocated per character.
        /// </summary>
        private readonly char[] _oneCharReadBuffer = new char[1];

        /// <summary>
        /// Holds the number being assembled; it is sized to the full message length, for example 6
        /// for three-dot-two.
        /// </summary>
        private StringBuilder _stringBuilder;
        /// <summary>
        /// Set once a dot arrives with enough characters before it. From then on, the window stops
        /// trimming and waits for the digits after the dot.
        /// </summary>
        private bool _dotReached;

        public Zp500NMessageSerializer(Zp500NConfiguration config, System.IO.Stream stream, ITextMessageMapper messageMapper)
            : base(stream, messageMapper)
        {
            _numbersBeforeDot = config.NumbersBeforeDot;
            _numbersAfterDot = config.NumbersAfterDot;
            _stringBuilder = new StringBuilder(_numbersBeforeDot + _numbersAfterDot + 1);
        }

        /// <inheritdoc />
        public override async Task<SerializationMessage> ReadAsync()
        {
            CheckNotDisposed();
            // The lock returns null when another read holds it, so concurrent reads throw instead
            // of interleaving characters.
            using var unLocker = ReadLock.TryAcquireWithUnLocker();
            if (unLocker is null)
            {
                throw new InvalidOperationException("Data is already being read.");
            }

            SerializationMessage returnMessage;
            do
            {
                // read one character at a time
                if (await Reader.ReadAsync(_oneCharReadBuffer, 0, 1).ConfigureAwait(false) <= 0)
                {
                    // At end of stream, the partly assembled characters stay buffered for a later
                    // read.
                    return null;
                }

                returnMessage = AppendNewCharacter(_oneCharReadBuffer[0]);
            } while (returnMessage is null);

            return returnMessage;
        }

        /// <inheritdoc />
        protected override SerializationMessage ReadInternal()
        {
            int readText;
            SerializationMessage returnMessage;
            do
            {
                // read one character at a time
                readText = Reader.Read();
                // Read returns -1 at end of stream.
                if (readText < 0)
                {
                    return null;
                }

                returnMessage = AppendNewCharacter((char)readText);
            } while (returnMessage is null);

            return returnMessage;
        }

        private SerializationMessage AppendNewCharacter(char character)
        {
            _stringBuilder = _stringBuilder.Append(character);

            if (character.Equals(DecimalDot))
            {
                // A dot that arrives too early discards the partial number. For example, with
                // three before, "12." has length 3, so it is cleared, and "12.5" never produces a
                // message.
                if (_stringBuilder.Length <= _numbersBeforeDot)
                {
                    _stringBuilder.Clear();
                    return null;
                }

                _dotReached = true;
            }

            // handle leading and trailing spaces at the start
            if (!_dotReached && _stringBuilder.Length > _numbersBeforeDot)
            {
                // This keeps only the last characters before the dot. For example, with three
                // before, " 12345.67" is trimmed to "345" before the dot and emits "345.67".
                _stringBuilder = _stringBuilder.Remove(0, 1);
            }

            // check if Message is complete
            if (_dotReached && _stringBuilder.Length == _numbersBeforeDot + _numbersAfterDot + 1)
            {
                // The length includes the dot, so three-dot-two emits after 3 + 2 + 1 = 6
                // characters.
                var messageString = _stringBuilder.ToString();
                _stringBuilder = _stringBuilder.Clear();
                _dotReached = false;
                // If the mapper returns null, the read loops carry on with the next number.
                return MessageMapper.MapStringToMessage(messageString);
            }

            return null;
        }
    }
}
