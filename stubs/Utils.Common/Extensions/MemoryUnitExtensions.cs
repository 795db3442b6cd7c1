// Stand-in for Utils.Common, which no registry here serves: converts data sizes between memory units.
using System;

namespace Utils.Common.Extensions
{
    /// <summary>
    /// Memory units, each 1024 times the one before; the callers spell the same unit in several ways.
    /// </summary>
    public enum MemoryUnit
    {
        Byte = 0,
        KiloByte = 1,
        MegaByte = 2,
        GigaByte = 3,
        TeraByte = 4,

        B = Byte,
        Bytes = Byte,
        MB = MegaByte,
        Mb = MegaByte,
        MiB = MegaByte,
        MegaBytes = MegaByte,
        Megabyte = MegaByte,
        Megabytes = MegaByte,
        Gb = GigaByte,
        Gigabyte = GigaByte,
        Gigabytes = GigaByte,
    }

    public static class MemoryUnitExtensions
    {
        /// <summary>
        /// Converts <paramref name="value"/> given in <paramref name="from"/> into <paramref name="to"/>.
        /// </summary>
        public static double Convert(this double value, MemoryUnit from, MemoryUnit to)
            => value * Math.Pow(1024, (int)from - (int)to);

        public static double Convert(this long value, MemoryUnit from, MemoryUnit to)
            => Convert((double)value, from, to);

        public static double Convert(this int value, MemoryUnit from, MemoryUnit to)
            => Convert((double)value, from, to);
    }
}
