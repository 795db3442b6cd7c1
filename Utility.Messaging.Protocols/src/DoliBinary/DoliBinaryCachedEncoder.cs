using JetBrains.Annotations;
using System;

namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// Wraps one SerialSensorDoli instance, so the change-detection state it keeps lives as long as
    /// this encoder and is shared by every Encode call.
    /// </summary>
    internal class DoliBinaryCachedEncoder
    {
        // the max byte is the heartbeat
        public const byte MaxUsedByte = 0x4F; // the heartbeat

        public const int ValueCount = 4; // the maximum number of sensor inputs

        // the max number of bytes the message can take after encoding
        public const int MaxMessageByteSize = 46;

        private readonly DoliBinaryEncoderType _type;

        /// <summary>
        /// Holds the previously sent values; one encoder per stream keeps the only-changed
        /// comparison consistent.
        /// </summary>
        private readonly SerialSensorDoli _doli = new SerialSensorDoli();

        public DoliBinaryCachedEncoder(DoliBinaryEncoderType type)
        {
            _type = type;
        }

        private static byte TypeToControlByte(DoliBinaryEncoderType type)
        {
            switch (type)
            {
                case DoliBinaryEncoderType.OnlyDiffValues:
                    return SerialSensorDoli.SERIAL_CTRL_COMPRESSED;
                case DoliBinaryEncoderType.AllSpecifiedValues:
                    return SerialSensorDoli.SERIAL_CTRL_UNCOMPRESSED;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown type.");
            }
        }

        /// <summary>
        /// Encode the values into the buffer.
        /// </summary>
        /// <param name="maxFourValues">A list of values, maximum of four values. If a value is missing for an index, then its value in the message should be missing also.</param>
        /// <param name="multipliers">These values are multiplied by the corresponding <paramref name="maxFourValues"/> values (to normalize them).</param>
        /// <param name="buffer">This buffer receives the values. Must have at least <see cref="MaxMessageByteSize"/> bytes space.</param>
        /// <returns>The number of bytes placed into <paramref name="buffer"/>.</returns>
        public int Encode(double?[] maxFourValues, double[] multipliers, byte[] buffer)
        {
            if (maxFourValues == null) throw new ArgumentNullException(nameof(maxFourValues));
            if (multipliers == null) throw new ArgumentNullException(nameof(multipliers));
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            // Fewer than four values is allowed; the missing trailing channels are left out of the
            // packet.
            if (maxFourValues.Length > ValueCount) throw new ArgumentOutOfRangeException(nameof(maxFourValues), $"Need less than or equal to {ValueCount} values.");
            if (maxFourValues.Length != multipliers.Length) throw new ArgumentOutOfRangeException(nameof(multipliers), $"Values and multipliers must have the same number of items.");

            // The mode bits come from the type, and the low four bits are added below, one per
            // present channel.
            byte controlByte = TypeToControlByte(_type);
            var fourValues = new int[4];

            for (int i = 0; i < ValueCount; i++)
            {
                var maxValue = i < maxFourValues.Length ? maxFourValues[i] : null;
                // A null value leaves its channel bit clear, so that channel is not sent at all,
                // not sent as zero.
                if (i < maxFourValues.Length && maxValue != null)
                {
                    controlByte |= (byte)(1 << i);
                    // Example: 1.2345 with multiplier 1000 becomes 1235. The product must fit in
                    // an int, since the cast does not check for overflow.
                    fourValues[i] = FastRound(multipliers[i] * maxValue.Value);
                }
            }
            return EncodeInternal(fourValues, buffer, controlByte);
        }

        private unsafe int EncodeInternal(int[] fourValues, byte[] encodedBytes, byte controlByte)
        {
            if (fourValues == null) throw new ArgumentNullException(nameof(fourValues));
            if (encodedBytes == null) throw new ArgumentNullException(nameof(encodedBytes));
            if (fourValues.Length != ValueCount) throw new ArgumentOutOfRangeException(nameof(fourValues), $"Need exactly {ValueCount} values.");
            // 46 bytes covers the worst case: the control byte, eight 16-bit halves and two CRC
            // bytes are 19 bytes, each may be doubled by DLE escaping to 38, plus the two-byte
            // start and two-byte end frames.
            if (encodedBytes.Length < MaxMessageByteSize) throw new ArgumentOutOfRangeException(nameof(fourValues), $"At least {MaxMessageByteSize} byte needed in the buffer.");

            // The arrays are pinned so the pointer-based protocol code can read and write them
            // without the garbage collector moving them.
            fixed (int* inputs = fourValues)
            {
                fixed (byte* buffer = encodedBytes)
                {
                    return _doli.SerialDoliProtocol(inputs, buffer, controlByte);
                }
            }
        }

        [UsedImplicitly]
        internal static int FastRound(double value)
        {
            // Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3, unlike Math.Round, which
            // rounds half to even by default.
            return value >= 0 ? (int) (value + 0.5) : (int) (value - 0.5);
        }
    }
}
