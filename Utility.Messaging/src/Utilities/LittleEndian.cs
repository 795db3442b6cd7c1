/*
 * Reads and writes UInt16 and float values in little-endian order at the start of a span;
 * BinaryPrimitives throws if the span is shorter than 2 or 4 bytes. WriteUInt16(0x1234) stores
 * 0x34, then 0x12.
 */
using System;
using System.Buffers.Binary;
using JetBrains.Annotations;

namespace Utility.Messaging.Utilities
{
    public static class LittleEndian
    {
        #region UInt16

        [Pure]
        public static UInt16 ReadUInt16(ReadOnlySpan<byte> buffer)
        {
            return BinaryPrimitives.ReadUInt16LittleEndian(buffer);
        }

        public static void WriteUInt16(UInt16 value, Span<byte> buffer)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(buffer, value);
        }

        #endregion

        #region Float32

        [Pure]
        public static Single ReadFloat32(ReadOnlySpan<byte> buffer)
        {
            // Floats travel as their raw bits through FloatUInt, so the byte order applies to the
            // bit pattern rather than to a converted integer.
            return FloatUInt.ToFloat32(BinaryPrimitives.ReadUInt32LittleEndian(buffer));
        }

        public static void WriteFloat32(Single value, Span<byte> buffer)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(buffer, FloatUInt.ToUInt32(value));
        }

        #endregion
    }
}
