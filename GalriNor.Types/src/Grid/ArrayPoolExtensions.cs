/*
 * Reads the private bucket state of an ArrayPool<T> through reflection and turns it into a
 * per-bucket usage report. GetStatistics fetches the pool's "_buckets" array and hands each
 * element to GetBucketInfo. GetBucketInfo reads that bucket's "_bufferLength" and "_buffers"
 * fields and wraps the counts, with the item byte size, in a BucketInfo. ToFormattedString then
 * prints one line per BucketInfo, followed by a summary of the largest bucket fraction and the
 * overall megabyte totals.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using System.Reflection;
using System.Text;

namespace GalriNor.Types.Grid
{
    public static class ArrayPoolExtensions
    {
        /// <summary>
        /// Single throws if the runtime pool type has no field named "_buckets", or has more than
        /// one. This works only for pool types that keep their buckets in such a field.
        /// </summary>
        [Pure, NotNull, ItemNotNull]
        public static BucketInfo[] GetStatistics<T>([NotNull] this ArrayPool<T> arrayPool) where T : struct
        {
            // ReSharper disable once PossibleNullReferenceException
            // ReSharper disable once ImplicitlyCapturedClosure
            var bucketsArray = (Array)arrayPool.GetType().GetRuntimeFields().Single(info => info.Name == "_buckets").GetValue(arrayPool);

            var info = new BucketInfo[bucketsArray.Length];
            // Results keep the order of the buckets array, with one BucketInfo per element.
            for (var idx = 0; idx < bucketsArray.Length; idx++) {
                var bucket = bucketsArray.GetValue(idx);
                info[idx] = GetBucketInfo<T>(bucket);
            }

            return info;
        }

        [NotNull]
        private static BucketInfo GetBucketInfo<T>(object bucket) where T : struct
        {
            var bucketFields = bucket.GetType().GetRuntimeFields().ToList();

            // ReSharper disable once PossibleNullReferenceException
            // ReSharper disable once ImplicitlyCapturedClosure
            var bufferLength = (int)bucketFields.Single(field => field.Name == "_bufferLength").GetValue(bucket);//private readonly int _bufferLength;
            var buffers = (T[][])bucketFields.Single(field => field.Name == "_buffers").GetValue(bucket);//private T[][] _buffers;

            // Non-null slots of "_buffers" are counted and passed to BucketInfo as usedArrays,
            // while the slot array's length becomes totalArrays.
            var buffersPresentCount = buffers.Count(arr => arr != null);

            var itemSizeBytes = MarshalExtender.GetMarshalItemByteSize<T>();

            // BucketInfo throws if the buffer length or the slot count is zero, or if the item
            // size is not positive.
            return new BucketInfo(bufferLength, buffers.Length, buffersPresentCount, itemSizeBytes);
        }

        [NotNull]
        public static string ToFormattedString([NotNull]IReadOnlyCollection<BucketInfo> stats)
        {
            var sb = new StringBuilder();

            sb.AppendLine("====================================================================");

            foreach (var stat in stats) {
                sb.AppendLine(stat.ToString());
            }

            sb.AppendLine("--------------------------------------------------------------------");
            const string formatReport = "{0,6:P1}\t{1,6:F1}MB/{2,6:F1}MB={3,6:P1}";
            // Max throws on an empty collection, so stats must hold at least one bucket.
            var maxFrac = stats.Max(info => info.UsedFrac);
            var sumUsedMB = stats.Sum(info => info.UsedMB);
            var sumCapacityMB = stats.Sum(info => info.CapacityMB);
            // The overall fraction weights buckets by capacity instead of averaging their
            // fractions. For example, 1 MB used of 2 MB plus 0 MB used of 8 MB gives 10%, while
            // maxFrac is 50%.
            var usedFrac = sumUsedMB / sumCapacityMB;

            sb.AppendLine($"\t\t\t\t\tMaxBucketUsage=" + string.Format(formatReport, maxFrac, sumUsedMB, sumCapacityMB, usedFrac));
            sb.AppendLine("====================================================================");
            return sb.ToString();
        }
    }
}
