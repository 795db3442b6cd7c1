/*
 * LINQ-style helpers for index pairing, for wrapping a sequence into the project's disposable and
 * reference-counted list types, for min/max/average scans that skip missing values, for a zip that
 * insists on equal lengths, and for element-wise cloning. The wrapping methods only check for null
 * and hand the sequence to the list constructor. The numeric scans make a single pass and return
 * null when they saw no usable value. WithIndex, ZipExact and Clone are lazy and do their work
 * only as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalriNor.Types.Grid;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Indexes are zero-based and come from the Select overload that passes each element's
		/// position; the static lambda captures nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[Pure]
		public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> self) =>
			self.Select(static (item, index) => (item, index));

        public static DisposableList<T> ToDisposableList<T>(this IEnumerable<T> disposables)
            where T : class, IDisposable
        {
            if(disposables == null)
                throw new ArgumentNullException(nameof(disposables));
            return new DisposableList<T>(disposables);
        }

        public static DisposableListNullable<T> ToDisposableListNullable<T>(this IEnumerable<T> disposables)
            where T : class, IDisposable
        {
            if(disposables == null)
                throw new ArgumentNullException(nameof(disposables));
            return new DisposableListNullable<T>(disposables);
        }

        /// <summary>
        /// retain is passed unchanged to the list constructor, which decides its effect.
        /// </summary>
        public static RetainableList<T> ToRetainableList<T>(this IEnumerable<T> disposables, bool retain = false)
            where T : class, IReferenceCountable<T>
        {
            if (disposables == null)
                throw new ArgumentNullException(nameof(disposables));
            return new RetainableList<T>(disposables, retain);
        }

        public static RetainableListNullable<T> ToRetainableListNullable<T>(this IEnumerable<T> disposables, bool retain = false)
            where T : class, IReferenceCountable<T>
        {
            if (disposables == null)
                throw new ArgumentNullException(nameof(disposables));
            return new RetainableListNullable<T>(disposables, retain);
        }

        [Pure]
        public static (double min, double max)? MinMax(this IEnumerable<double?> numbers)
        {
            // Nulls are skipped, so an empty or all-null sequence leaves min null and returns
            // null. For example, [null, 3, 1] gives (1, 3).
            double? min = null, max = null;
            foreach (var number in numbers)
            {
                if (number == null)
                    continue;
                if (min == null || number < min)
                    min = number;
                if (max == null || number > max)
                    max = number;
            }

            if (min == null || max == null)
                return null;

            return (min.Value, max.Value);
        }

        [Pure]
        public static (double min, double max)? MinMax(this IEnumerable<double> numbers)
        {
            // The sentinels are replaced by the first value. NaN fails every comparison, so it
            // never changes min or max, and it does not set any.
            var minOpt = double.MaxValue;
            var maxOpt = double.MinValue;
            var any = false;
            // For example, [2, NaN, -1] gives (-1, 2), while [NaN] alone or an empty sequence
            // gives null.
            foreach (var number in numbers)
            {
                if (number < minOpt)
                    minOpt = number;
                if (number > maxOpt)
                    maxOpt = number;
                if (!double.IsNaN(number))
                    any = true;
            }

            return any ? (minOpt, maxOpt) : ((double, double)?)null;
        }

        [Pure]
        public static (double min, double max, double avg)? MinMaxAvg(this IEnumerable<double?> numbers)
        {
            double? min = null, max = null;
            double sum = 0;
            int count = 0; //there can be no values
            foreach (var number in numbers)
            {
                // Both null and NaN are skipped, so they count toward neither the bounds nor the
                // average. For example, [1, null, 5, NaN] gives (1, 5, 3).
                if (number is not null && !double.IsNaN(number.Value))
                {
                    if (min == null || number < min)
                        min = number;
                    if (max == null || number > max)
                        max = number;
                    sum += number.Value;
                    count++;
                }
            }
            // count is zero exactly when min is null, so an empty or all-missing sequence returns
            // null and the division below never divides by zero.
            if (min == null || max == null || count == 0)
                return null;
            var avg = sum / count;
            
            return (min.Value, max.Value, avg);
        }

        [Pure]
        public static (double min, double max, double avg)? MinMaxAvg(this IEnumerable<double> numbers)
        {
            var min = double.MaxValue;
            var max = double.MinValue;
            var sum = 0.0;
            var count = 0; //there can be no values
            var any = false;
            foreach (var number in numbers)
            {
                if (!double.IsNaN(number))
                {
                    if (number < min)
                        min = number;
                    if (number > max)
                        max = number;
                    sum += number;
                    count++;
                    any = true;
                }
            }

            // any is set together with count, so sum / count runs only when count is at least 1,
            // and the sentinels have by then been replaced by real values.
            return any ? (min, max, sum / count) : ((double, double, double)?)null;
        }

        [Pure]
        public static IEnumerable<TResult> ZipExact<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector)
        {
            // The using declarations dispose both enumerators when iteration ends, including when
            // the length check throws or the caller stops early.
            using var enum1 = first.GetEnumerator();
            using var enum2 = second.GetEnumerator();
            // Pairs are yielded before a mismatch is found, so with [1, 2] and [a] the caller
            // receives (1, a) and then gets the exception on asking for the next item.
            while (enum1.MoveNext())
            {
                if (enum2.MoveNext())
                    yield return resultSelector(enum1.Current, enum2.Current);
                else
                    throw new InvalidOperationException("Sequences differed in length.");
            }
            // This is reached once first is exhausted, and any element left in second means second
            // was longer.
            if (enum2.MoveNext())
                throw new InvalidOperationException("Sequences differed in length.");
        }

        [Pure]
        public static IEnumerable<T> Clone<T>(this IEnumerable<T> items)
            where T : ICloneable
        {
            // Clone returns object, hence the cast. Because the result is lazy, each enumeration
            // of it clones every element again.
            return items.Select(v => (T)v.Clone());
        }
    }
}
