using System;
using System.Buffers;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    /// <summary>
    /// Puts the master in the _Transmission_ state, where it transmits all actively scanned data channels in addition to heart rate transmitter synchronisation.
    /// </summary>
    public class CylalixBinaryStartTransmission : ICylalixBinaryMessage, IRequest
    {
        #region Constructors

        /// <param name="channelCount">The number of channels to start transmitting.</param>
        public CylalixBinaryStartTransmission(int channelCount)
        {
            // The count must lie between 0 and 8 inclusive. It is checked again when decoding,
            // because From goes through this constructor.
            if (channelCount < 0 || channelCount > 8)
                throw new ArgumentException("Invalid number of channels.", nameof(channelCount));
            ChannelCount = channelCount;
        }

        /// <summary>
        /// Used by nothing shown here; it leaves ChannelCount at 0.
        /// </summary>
        private CylalixBinaryStartTransmission()
        {
        }

        #endregion

        #region CylalixBinaryMessage Override Methods

        private const byte CommandCode = 0x80;

        /// <summary>
        /// The number of sequential channels to start transmitting, starting from channel number 0.
        /// </summary>
        public int ChannelCount { get; }

        [Pure]
        internal static bool IsValidPrefix(byte b0, byte b1, out int totalMessageLengthBytes)
        {
            // Checks the two header bytes against CommandCode and reports how many bytes the whole
            // message needs.
            return CylalixBinaryMessageFactory.IsValidCommandHeaderExt(b0, b1, CommandCode, out totalMessageLengthBytes);
        }

        #endregion

        #region Static Factory

        [Pure]
        internal static CylalixBinaryStartTransmission From(ReadOnlySpan<byte> data)
        {
            // The CRC is checked before the payload is read. Byte 2 holds the channel count, and a
            // value above 8 throws in the constructor.
            CylalixBinaryMessageFactory.CheckMessageCrc(data);
            return new CylalixBinaryStartTransmission(data[2]);
        }

        #endregion

        [Pure]
        public int WriteMessageTo(Span<byte> buffer)
        {
            // The count goes in the byte that From reads back at offset 2.
            return CylalixBinaryMessageFactory.WriteCommandTo(CommandCode, ChannelCount, buffer);
        }
    }
}
