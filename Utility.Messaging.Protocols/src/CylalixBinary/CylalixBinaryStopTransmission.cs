/*
 * Reads and writes the binary stop-transmission command, which has command code 0x81 and one
 * reserved payload byte. IsValidPrefix recognises the command from its first two bytes and reports
 * the total frame length. From checks the CRC of a complete frame before reading the payload.
 * WriteMessageTo writes the frame through the shared factory.
 */
using System;
using System.Buffers;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    /// <summary>
    /// Puts the DSP in the _Search_ state, which all transmission stopped until a _Start Transmission_ message is received.
    /// </summary>
    public class CylalixBinaryStopTransmission : ICylalixBinaryMessage, IRequest
    {
        #region CylalixBinaryMessage Override Methods

        private const byte CommandCode = 0x81;

        [Pure]
        internal static bool IsValidPrefix(byte b0, byte b1, out int totalMessageLengthBytes)
        {
            return CylalixBinaryMessageFactory.IsValidCommandHeaderExt(b0, b1, CommandCode, out totalMessageLengthBytes);
        }

        #endregion

        #region Static Factory

        [Pure]
        internal static CylalixBinaryStopTransmission From(ReadOnlySpan<byte> data)
        {
            CylalixBinaryMessageFactory.CheckMessageCrc(data);
            // Byte 2 is reserved, and any value other than 0 throws. WriteMessageTo always passes
            // 0 for that byte, so a frame written by this class is accepted here.
            if (data[2] != 0)
                throw new ArgumentException("Reserved byte is not 0.", nameof(data));

            return new CylalixBinaryStopTransmission();
        }

        #endregion

        [Pure]
        public int WriteMessageTo(Span<byte> buffer)
        {
            return CylalixBinaryMessageFactory.WriteCommandTo(CommandCode, 0, buffer);
        }
    }
}
