/*
 * Enum utilities for listing an enum's values, either unsorted or by integer value, for splitting
 * a flags value into its declared members, and for setting or clearing flag bits. Both flag
 * setters go through SetEnumFlagsOnOff, which does the bit arithmetic on 64-bit integers and
 * converts the result back to T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    [PublicAPI]
    public static class EnumHelper
    {
        [Pure]
        public static T[] GetEnumValues<T>() where T : struct, IConvertible
        {
            return (T[]) Enum.GetValues(typeof (T));
        }

        [Pure]
        public static T[] GetEnumValuesSorted<T>() where T : struct, IConvertible
        {
            // Values are ordered by ToInt32 of each value, and that conversion throws for values
            // outside the Int32 range.
            return GetEnumValues<T>().OrderBy(v => v.ToInt32(null)).ToArray();
        }

        [Pure]
        public static IEnumerable<T> EnumerateFlags<T>(T flags) where T : Enum
        {
            // Zero-valued members are skipped because HasFlag with zero is always true. Composite
            // members are yielded too when all of their bits are set.
            foreach (Enum flag in Enum.GetValues(typeof(T)))
                if (Convert.ToInt64(flag) != 0 && flags.HasFlag(flag))
                    yield return (T)flag;
        }

        [Pure]
        public static T SetEnumFlagOn<T>(this T flags, T flagValue) where T : struct, IComparable, IFormattable, IConvertible
        {
            return flags.SetEnumFlagsOnOff(true, flagValue);
        }

        [Pure]
        public static T SetEnumFlagOff<T>(this T flags, T flagValue) where T : struct, IComparable, IFormattable, IConvertible
        {
            return flags.SetEnumFlagsOnOff(false, flagValue);
        }

        //https://stackoverflow.com/a/8473116
        [Pure]
        public static T SetEnumFlagsOnOff<T>(this T flags, bool onNotOff, T flagValue) where T : struct, IComparable, IFormattable, IConvertible
        {
            // The generic constraints cannot require an enum, so the check happens at run time.
            if (!typeof(T).IsEnum)
                throw new ArgumentOutOfRangeException(nameof(T), $"{nameof(T)} must be an enum type.");
            // Going through UInt64 lets every underlying enum type share one bitwise path;
            // negative signed values are reinterpreted as their 64-bit two's complement bits before masking.
            var flag = typeof(T).GetEnumUnderlyingType() == typeof(ulong) ? flags.ToUInt64(null) : unchecked((ulong)flags.ToInt64(null));
            var value = typeof(T).GetEnumUnderlyingType() == typeof(ulong) ? flagValue.ToUInt64(null) : unchecked((ulong)flagValue.ToInt64(null));
            // For example, flags 0b0101 with flagValue 0b0011 gives 0b0111 when turning on and
            // 0b0100 when turning off.
            var result = onNotOff ? flag | value : flag & ~value;
            return (T)Enum.ToObject(typeof(T), result);
        }
    }
}
