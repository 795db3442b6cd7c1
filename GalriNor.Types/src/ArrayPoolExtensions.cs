/*
 * Reports how full each size bucket of an ArrayPool is, and sums or maximizes those figures across
 * buckets. GetStatistics reads the pool's private _buckets array through reflection. GetBucketInfo
 * turns each bucket into a BucketInfo from the bucket's _bufferLength and _buffers fields plus the
 * marshalled byte size of T. The IEnumerable extensions then fold a set of BucketInfo values into
 * a single number, so they work on the output of GetStatistics.
 */
namespace GalriNor.Types {
  using System;
  using System.Buffers;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  public static class ArrayPoolExtensions {
    /// <summary>
    /// Immutable snapshot of one bucket. The internal constructor rejects non-positive length,
    /// total and item size, and negative used counts, so TotalArrays is never zero when UsedPercent
    /// divides by it.
    /// </summary>
    public class BucketInfo {
      public int ItemSizeBytes { get; }

      public int ArrayLength { get; }

      public int TotalArrays { get; }

      public int UsedArrays { get; }

      internal BucketInfo(int arrayLength, int totalArrays, int usedArrays, int itemSizeBytes) {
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

        this.ArrayLength = arrayLength;
        this.TotalArrays = totalArrays;
        this.UsedArrays  = usedArrays;
        this.ItemSizeBytes = itemSizeBytes;
      }

      /// <summary>
      /// Integer division truncates: 3 used of 8 gives 300 / 8 = 37.
      /// </summary>
      public int UsedPercent => this.UsedArrays * 100 / this.TotalArrays;

      /// <summary>
      /// Widened to long before multiplying, because length 8,388,608 times 8 bytes times 32 arrays
      /// is 2,147,483,648, one past int.MaxValue.
      /// </summary>
      public long CapacityBytes => (long) this.ArrayLength * this.ItemSizeBytes * this.TotalArrays;

      public long UsedBytes => (long) this.ArrayLength * this.ItemSizeBytes * this.UsedArrays;

      /// <summary>
      /// The megabyte figures use integer division, so anything under 1 MB shows as 0.
      /// </summary>
      public override string ToString() =>
        $"[{this.ArrayLength};{this.ItemSizeBytes}] {this.UsedArrays}/{this.TotalArrays} = {this.UsedPercent}% " +
        $"{this.UsedBytes / MegaByte}/{this.CapacityBytes / MegaByte}MB";
    }

    public const int MegaByte = 1024 * 1024;

    /// <summary>
    /// Enumerable.Max throws InvalidOperationException on an empty sequence, and so does
    /// GetMaxArrayLength below; the two Sum methods return 0 instead.
    /// </summary>
    public static int GetMaxUsedPercent(this IEnumerable<BucketInfo> infos) {
      if (infos == null) {
        throw new ArgumentNullException(nameof(infos));
      }

      return infos.Max(info => info.UsedPercent);
    }

    public static int GetMaxArrayLength(this IEnumerable<BucketInfo> infos) {
      if (infos == null) {
        throw new ArgumentNullException(nameof(infos));
      }

      return infos.Max(info => info.ArrayLength);
    }

    public static long GetTotalCapacityBytes(this IEnumerable<BucketInfo> infos) {
      if (infos == null) {
        throw new ArgumentNullException(nameof(infos));
      }

      return infos.Sum(info => info.CapacityBytes);
    }

    public static long GetUsedCapacityBytes(this IEnumerable<BucketInfo> infos) {
      if (infos == null) {
        throw new ArgumentNullException(nameof(infos));
      }

      return infos.Sum(info => info.UsedBytes);
    }

    /// <summary>
    /// WARNING: Experimental. Requires ArrayPool with ArrayPool ojects having _buckets field of type Bucket[].
    /// </summary>
    public static BucketInfo[] GetStatistics<T>(this ArrayPool<T> arrayPool) where T : struct {
      // Single throws if the pool's runtime type has no field named _buckets or has more than one,
      // so an unsupported pool fails here instead of returning partial figures.
      if (arrayPool == null) {
        throw new ArgumentNullException(nameof(arrayPool));
      }

      var bucketsInfo = arrayPool.GetType().GetRuntimeFields().Single(info => info.Name == "_buckets");

      var buckets = (Array) bucketsInfo.GetValue(arrayPool);

      var result = new BucketInfo[buckets.Length];

      for (int i = 0; i < buckets.Length; i++) {
        result[i] = GetBucketInfo<T>(buckets.GetValue(i));
      }

      return result;
    }

    private static BucketInfo GetBucketInfo<T>(object bucket) where T : struct {
      if (bucket == null) {
        throw new ArgumentNullException(nameof(bucket));
      }

      // Fields are looked up on the bucket's runtime type. A missing field makes Single throw, and
      // a _buffers field that is not a T[][] makes the cast throw.
      var bucketInfos = bucket.GetType().GetRuntimeFields().ToList();

      int bufferLength = (int) bucketInfos.Single(info => info.Name == "_bufferLength").GetValue(bucket);

      var buffers = (T[][]) bucketInfos.Single(info => info.Name == "_buffers").GetValue(bucket);

      // UsedArrays is the count of non-null slots in _buffers, while TotalArrays is the number of
      // slots.
      int usedBuffers = buffers.Count(arr => arr != null);

      return new BucketInfo(bufferLength, buffers.Length, usedBuffers, MarshalExtender.GetMarshalItemByteSize<T>());
    }
  }
}
