/*
 * Copies arrays of byte, float or double to and from unmanaged memory through the typed
 * Marshal.Copy overloads. The public generic methods compare typeof(T) with those three types,
 * cast the array through object to the matching array type, and call the private overload of the
 * same name; any other T throws NotSupportedException. startIndex and itemCount count elements,
 * not bytes, so GetMarshalItemByteSize is what converts an item count into the byte size of an
 * unmanaged buffer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GalriNor.Types
{
    internal static class MarshalExtender
    {
        /// <summary>
        ///     Calculates the number of bytes required to accommodate one instance of <typeparamref name="T" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetMarshalItemByteSize<T>()
            where T : struct
        {
            // For byte, float and double this gives 1, 4 and 8, so a buffer for 10 doubles needs
            // 10 * 8 = 80 bytes.
            return Marshal.SizeOf<T>();
        }

        /// <summary>
        ///     Copies the specified number of items from <paramref name="srcArray" />
        ///     to the specified <paramref name="destination" /> memory address.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CopyToIntPtr<T>(T[] srcArray, int startIndex, IntPtr destination, int itemCount)
            where T : struct
        {
            // C# allows no direct conversion from T[] to byte[], so the array is cast through
            // object; once typeof(T) has matched, the as-cast cannot give null. The static type
            // byte[] then makes overload resolution pick the private byte[] overload, not this
            // generic method again.
            if (typeof(T) == typeof(byte))
                CopyToIntPtr((object)srcArray as byte[], startIndex, destination, itemCount);
            else if (typeof(T) == typeof(float))
                CopyToIntPtr((object)srcArray as float[], startIndex, destination, itemCount);
            else if (typeof(T) == typeof(double))
                CopyToIntPtr((object)srcArray as double[], startIndex, destination, itemCount);

            else throw new NotSupportedException(
                $"Specified type {typeof(T).Name} is not supported for Marshal.Copy().");
        }

        /// <summary>
        ///     Updates data in the specified <paramref name="destArray" /> from the memory
        ///     at the address specified in <paramref name="source" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateFromIntPtr<T>(IntPtr source, T[] destArray, int startIndex, int itemCount)
            where T : struct
        {
            // The same dispatch runs in the other direction, and destArray must already hold
            // startIndex + itemCount elements, because it is written into and never resized.
            if (typeof(T) == typeof(byte))
                UpdateFromIntPtr(source, (object)destArray as byte[], startIndex, itemCount);
            else if (typeof(T) == typeof(float))
                UpdateFromIntPtr(source, (object)destArray as float[], startIndex, itemCount);
            else if (typeof(T) == typeof(double))
                UpdateFromIntPtr(source, (object)destArray as double[], startIndex, itemCount);

            else throw new NotSupportedException(
                $"Specified type {typeof(T).Name} is not supported for Marshal.Copy().");
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(byte[] srcArray, int startIndex, IntPtr destination, int itemCount)
        {
            // Marshal.Copy checks the managed range and throws when startIndex + itemCount passes
            // the array's end, but it cannot check the unmanaged side: destination must have
            // itemCount elements of room.
            Marshal.Copy(srcArray, startIndex, destination, itemCount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, byte[] destArray, int startIndex, int itemCount)
        {
            // source must point to at least itemCount readable elements of the array's element
            // type.
            Marshal.Copy(source, destArray, startIndex, itemCount);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(float[] srcArray, int startIndex, IntPtr destination, int itemCount)
        {
            Marshal.Copy(srcArray, startIndex, destination, itemCount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, float[] destArray, int startIndex, int itemCount)
        {
            Marshal.Copy(source, destArray, startIndex, itemCount);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToIntPtr(double[] srcArray, int startIndex, IntPtr destination, int itemCount)
        {
            Marshal.Copy(srcArray, startIndex, destination, itemCount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateFromIntPtr(IntPtr source, double[] destArray, int startIndex, int itemCount)
        {
            Marshal.Copy(source, destArray, startIndex, itemCount);
        }

    }
}
