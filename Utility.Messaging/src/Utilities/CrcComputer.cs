using System;

namespace Utility.Messaging.Utilities
{
    /// <summary>
    /// CRC-16 with the CCITT polynomial 0x1021, as the binary device protocols frame their packets.
    /// </summary>
    public static class CrcComputer
    {
        /// <summary>
        /// CRC-16/KERMIT: reflected, initial value 0, no final XOR ("123456789" gives 0x2189).
        /// </summary>
        public static ushort Crc16CcittKermit(ReadOnlySpan<byte> data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }

            return crc;
        }

        /// <summary>
        /// CRC-16/CCITT, not reflected, continuing from seed over length bytes (seed 0 gives
        /// CRC-16/XMODEM: "123456789" gives 0x31C3).
        /// </summary>
        public static unsafe ushort Crc16Ccitt(ushort seed, byte* data, int length)
        {
            ushort crc = seed;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }

            return crc;
        }
    }
}
