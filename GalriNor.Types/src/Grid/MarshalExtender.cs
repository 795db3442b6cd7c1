/*
 * Bridges generic managed arrays T[] and unmanaged memory. Marshal.Copy has only per-type array
 * overloads, so each public generic method tests typeof(T), casts the array with as, and forwards
 * to a private overload for byte, float or double. Any other element type, including ushort,
 * throws NotSupportedException. Counts and start indices are in elements, not bytes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GalriNor.Types.Grid
{
    internal static class MarshalExtender
    {
        /// <summary>
        /// Returns the marshal size of <c>T</c>. For example, the size of the <c>int</c> is 4 bytes.
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <returns>Size in bytes.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetMarshalItemByteSize<T>()
            where T : struct => Marshal.SizeOf<T>();

        /// <summary>
        /// Copies itemCount elements from srcArray[startIndex] onward to destination. Marshal.Copy
        /// throws if startIndex + itemCount runs past the end of the array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyToIntPtr<T>(T[] srcArray, int startIndex, IntPtr destination, int itemCount)
            where T : struct
        {
            if (typeof(T) == typeof(byte))
            {
                // The as cast cannot yield null here because T is byte in this branch, so the
                // array is a byte[].
                CopyToIntPtr(srcArray as byte[], startIndex, destination, itemCount);
            }
            else if (typeof(T) == typeof(float))
            {
                CopyToIntPtr(srcArray as float[], startIndex, destination, itemCount);
            }
            else if (typeof(T) == typeof(double))
            {
                CopyToIntPtr(srcArray as double[], startIndex, destination, itemCount);
            }
            else
            {
                throw new NotSupportedException($"Specified type {typeof(T).Name} is not supported for Marshal.Copy().");
            }
        }

        /// <summary>
        /// Reverse direction: fills destArray from startIndex with itemCount elements read from
        /// source, using the same type dispatch as CopyToIntPtr.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateFromIntPtr<T>(IntPtr source, T[] destArray, int startIndex, int itemCount)
            where T : struct
        {
            if (typeof(T) == typeof(byte))
            {
                UpdateFromIntPtr(source, destArray as byte[], startIndex, itemCount);
            }
            else if (typeof(T) == typeof(float))
            {
                UpdateFromIntPtr(source, destArray as float[], startIndex, itemCount);
            }
            else if (typeof(T) == typeof(double))
            {
                UpdateFromIntPtr(source, destArray as double[], startIndex, itemCount);
            }
            else
            {
                throw new NotSupportedException($"Specified type {typeof(T).Name} is not supported for Marshal.Copy().");
            }
        }

        /// <summary>
        /// These private overloads fix the array's static type so that overload resolution picks
        /// the matching Marshal.Copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(byte[] srcArray, int startIndex, IntPtr destination, int itemCount)
            => Marshal.Copy(srcArray, startIndex, destination, itemCount);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, byte[] destArray, int startIndex, int itemCount)
            => Marshal.Copy(source, destArray, startIndex, itemCount);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(float[] srcArray, int startIndex, IntPtr destination, int itemCount)
            => Marshal.Copy(srcArray, startIndex, destination, itemCount);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, float[] destArray, int startIndex, int itemCount)
            => Marshal.Copy(source, destArray, startIndex, itemCount);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(double[] srcArray, int startIndex, IntPtr destination, int itemCount)
            => Marshal.Copy(srcArray, startIndex, destination, itemCount);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, double[] destArray, int startIndex, int itemCount)
            => Marshal.Copy(source, destArray, startIndex, itemCount);
    }
}
