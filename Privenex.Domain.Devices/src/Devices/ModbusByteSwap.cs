/*
 * Swaps the two bytes inside every 16-bit word of a span of unmanaged values, in place, by viewing
 * its memory as ushorts.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace Privenex.Domain.Devices.Devices;

internal static class ModbusByteSwap
{
    public static void SwapNeighboringBytes<T>(Span<T> values) where T : unmanaged
    {
        var shortValues = MemoryMarshal.Cast<T, ushort>(values);
        for (var i = 0; i < shortValues.Length; i++)
        {
            shortValues[i] = BinaryPrimitives.ReverseEndianness(shortValues[i]);
        }
    }
}
