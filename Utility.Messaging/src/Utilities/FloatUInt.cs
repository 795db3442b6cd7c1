/*
 * Reinterprets the 32 bits of a float as a uint and back by overlaying both fields at offset 0, so
 * no numeric conversion occurs: 1.0f becomes 0x3F800000, not 1.
 */
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace Utility.Messaging.Utilities
{
    [StructLayout(LayoutKind.Explicit)]
    public struct FloatUInt
    {
        [FieldOffset(0)]
        private float flt32;

        [FieldOffset(0)]
        private uint uint32;
        
        [Pure]
        public static uint ToUInt32(float value)
        {
            var floatUInt = new FloatUInt { flt32 = value };

            return floatUInt.uint32;
        }

        [Pure]
        public static float ToFloat32(uint value)
        {
            var floatUInt = new FloatUInt { uint32 = value };

            return floatUInt.flt32;
        }
    }
}
