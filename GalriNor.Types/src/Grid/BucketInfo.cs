/*
 * Immutable usage figures for one pool bucket: array length, slot count, used slot count and item
 * size. Megabyte capacity, megabyte usage, fraction used and a full flag are derived from these on
 * each read.
 */
using System;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    public readonly struct BucketInfo
    {
        /// <summary>
        /// This is 2^20 bytes, so the MB figures are mebibytes.
        /// </summary>
        private const int Mega = 1048576;
        public readonly int ItemSizeBytes;

        /// <summary>
        /// totalArrays must be at least 1, which keeps CapacityMB above zero so UsedFrac never
        /// divides by zero. usedArrays may be 0 and is not capped at totalArrays.
        /// </summary>
        public BucketInfo(int arrayLength, int totalArrays, int usedArrays, int itemSizeBytes)
        {
            if (arrayLength <= 0) {
                throw new ArgumentOutOfRangeException(nameof(arrayLength));
            }

            if (totalArrays <= 0) {
                throw new ArgumentOutOfRangeException(nameof(totalArrays));
            }

            if (usedArrays < 0) {
                throw new ArgumentOutOfRangeException(nameof(usedArrays));
            }

            if (itemSizeBytes <= 0) {
                throw new ArgumentOutOfRangeException(nameof(itemSizeBytes));
            }

            ArrayLength = arrayLength;
            TotalArrays = totalArrays;
            UsedArrays = usedArrays;
            ItemSizeBytes = itemSizeBytes;
        }

        public readonly int ArrayLength;
        public readonly int TotalArrays;
        public readonly int UsedArrays;

        /// <summary>
        /// Casting to double first keeps large products from overflowing int. For example,
        /// 1,048,576 items of 4 bytes in 2 arrays gives 8.0 MB.
        /// </summary>
        public double CapacityMB => (double)ArrayLength * ItemSizeBytes * TotalArrays / Mega;
        public double UsedMB => (double)ArrayLength * ItemSizeBytes * UsedArrays / Mega;
        public double UsedFrac => UsedMB / CapacityMB;
        /// <summary>
        /// ToString reports a full bucket with a trailing "!!!".
        /// </summary>
        public bool BucketFull => UsedArrays >= TotalArrays;

        public override string ToString() => $"ArrayPoolBucket [{ItemSizeBytes}B; {ArrayLength,10:N0}]\t" +
                                             $"{UsedArrays,2}/{TotalArrays,2}\t" +
                                             $"{UsedMB,6:F1}MB/{CapacityMB,6:F1}MB={UsedFrac,6:P1} {(BucketFull ? "!!!" : "")}";
    }
}
