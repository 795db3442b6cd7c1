/*
 * Encodes and decodes Cylalix binary frames. Each frame has a header byte and a second byte, then
 * a payload, a two-byte little-endian CRC16 over every byte before it, and a 0xFF footer.
 * ParseHeader uses the first two bytes to pick the message type and the total frame length.
 * ParseMessage then hands the full frame to that type's From method. Command frames are six bytes
 * long, and value frames carry up to eight little-endian floats.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using JetBrains.Annotations;
using Utility.Messaging.Common;
using Utility.Messaging.Utilities;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    internal static class CylalixBinaryMessageFactory
    {
        /// <summary>
        /// 37 is the length of a value frame at the maximum of eight channels: 4 * 8 + 2 + 2 + 1.
        /// </summary>
        public const int MaxMessageLengthBytes = 37;
        private const int MinMessageLengthBytes = 5;

        private const byte CommandFrameHeader = 0xAA;
        private const byte FrameFooter = 0xFF;

        private const byte ValuesFrameHeader = 0xA0;

        [Pure]
        public static CylalixBinaryMessageType? ParseHeader(byte b0, byte b1, out int totalMessageLengthBytes)
        {
            if (CylalixBinaryStartTransmission.IsValidPrefix(b0, b1, out totalMessageLengthBytes))
                return CylalixBinaryMessageType.StartMeasuring;

            if (CylalixBinaryStopTransmission.IsValidPrefix(b0, b1, out totalMessageLengthBytes))
                return CylalixBinaryMessageType.StopMeasuring;

            if (CylalixBinaryRealTimeValuesNotification.IsValidPrefix(b0, b1, out totalMessageLengthBytes))
                return CylalixBinaryMessageType.RealTimeValues;

            return null;
        }

        [Pure]
        public static ICylalixBinaryMessage ParseMessage(CylalixBinaryMessageType msgType, ReadOnlySpan<byte> data)
        {
            switch (msgType)
            {
                case CylalixBinaryMessageType.StartMeasuring:
                    return CylalixBinaryStartTransmission.From(data);

                case CylalixBinaryMessageType.StopMeasuring:
                    return CylalixBinaryStopTransmission.From(data);

                case CylalixBinaryMessageType.RealTimeValues:
                    return CylalixBinaryRealTimeValuesNotification.From(data);

                default:
                    // Any enum value without a parser lands here and throws.
                    throw new ArgumentOutOfRangeException(nameof(msgType), msgType, null);
            }
        }

        [Pure]
        internal static bool IsValidCommandHeaderExt(byte b0, byte b1, byte expectedB1, out int totalMessageLengthBytes)
        {
            // Command frames have a fixed length of six bytes: header, command code, channel
            // count, two CRC bytes and the footer.
            if (b0 == CommandFrameHeader && b1 == expectedB1)
            {
                totalMessageLengthBytes = 6;
                return true;
            }

            totalMessageLengthBytes = -1;
            return false;
        }

        [Pure]
        internal static bool IsValidValuesHeader(byte b0, byte b1, out int totalMessageLengthBytes)
        {
            if (b0 == ValuesFrameHeader)
            {
                var count = b1; // Channel count.
                // Example: b1 = 3 gives 4 * 3 + 2 + 2 + 1 = 17 bytes. A count above eight is
                // rejected, which keeps every accepted frame within MaxMessageLengthBytes.
                if (count <= 8)
                {
                    totalMessageLengthBytes = 4 * count + 2 + 2 + 1; // header + values + CRC + footer.
                    return true;
                }
            }

            totalMessageLengthBytes = -1;
            return false;
        }

        internal static void CheckMessageCrc(ReadOnlySpan<byte> data)
        {
            // Five bytes are the least that can hold the two header bytes, the CRC and the footer.
            if (data.Length < 5)
                throw new ArgumentOutOfRangeException(nameof(data), "Message is too short.");

            if (data[data.Length - 1] != FrameFooter)
                throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, "Missing frame-footer.");

            // The CRC sits just before the footer and covers every byte from the header up to it.
            // For a 17-byte frame it is read from bytes 14 and 15 and computed over bytes 0 to 13.
            var msgCrc = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(data.Length - 3, 2));

            var calcCrc = CrcComputer.Crc16CcittKermit(data.Slice(0, data.Length - 3));

            if (msgCrc != calcCrc)
            {
                throw new CommunicationException(null, CommunicationStatusCode.InvalidDataFormat, "CRC16 does not match.");
            }
        }

        internal static int WriteCommandTo(byte commandCode, int channelCount, Span<byte> buffer)
        {
            if (buffer.Length < 5)
                throw new ArgumentOutOfRangeException(nameof(buffer), "Buffer is too short.");

            // Layout: 0xAA, command code, channel count cast to one byte (only its low byte is
            // kept), the CRC over those three bytes at 3 and 4, and the footer at 5.
            buffer[0] = CommandFrameHeader;
            buffer[1] = commandCode;
            buffer[2] = (byte)channelCount;

            var crc = CrcComputer.Crc16CcittKermit(buffer.Slice(0, 3));
            BinaryPrimitives.WriteUInt16LittleEndian(buffer.Slice(3, 2), crc);

            buffer[5] = FrameFooter;
            return 6;
        }

        internal static void PopulateValues(ReadOnlySpan<byte> data, List<double?> values)
        {
            // The channel count is taken from byte 1, and value i starts at offset 2 + 4 * i. For
            // example, channel 2 is read from bytes 10 to 13.
            var count = data[1];

            if (count < 0 || count > 8)
                throw new ArgumentException("Invalid number of channels.", "channelCount");

            for (var i = 0; i < count; ++i)
            {
                var val = LittleEndian.ReadFloat32(data.Slice(2 + 4 * i, 4));
                // A NaN on the wire becomes a null value. Values are appended after whatever the
                // list already holds.
                var v = float.IsNaN(val) ? (double?)null : val;
                values.Add(v);
            }
        }

        internal static int WriteValuesTo(IReadOnlyList<double?> values, Span<byte> buffer)
        {
            if (buffer.Length < 5)
                throw new ArgumentOutOfRangeException(nameof(buffer), "Buffer is too short.");

            var count = values.Count;
            buffer[0] = ValuesFrameHeader;
            buffer[1] = (byte)count;

            for (var i = 0; i < count; ++i)
            {
                var bufferSlice = buffer.Slice(2 + 4 * i, 4);
                // Null values are encoded as NaN, the reverse of PopulateValues.
                LittleEndian.WriteFloat32((float)(values[i] ?? float.NaN), bufferSlice);
            }

            // Example: two values fill bytes 2 to 9, so the CRC goes at 10 and 11 and the footer
            // at 12, and 13 is returned as the frame length.
            var crcPos = 2 + 4 * count;
            var crc = CrcComputer.Crc16CcittKermit(buffer.Slice(0, crcPos));
            BinaryPrimitives.WriteUInt16LittleEndian(buffer.Slice(crcPos, 2), crc);

            var footerPos = crcPos + 2;
            buffer[footerPos] = FrameFooter;

            return footerPos + 1;
        }
    }
}
