using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
	[PublicAPI]
	public static class ListExtensions
	{
		/// <summary>
		/// Resizes this list to given size. If the final size is greater than original, fills the space by repeating <paramref name="itemToRepeat"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">list is null</exception>
		/// <exception cref="ArgumentOutOfRangeException">newSize is negative</exception>
		public static void Resize<T>(this List<T> list, int newSize, T itemToRepeat)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));
			if (newSize < 0)
				throw new ArgumentOutOfRangeException(nameof(newSize));

			var count = list.Count;

			if (newSize < count)
			{
				list.RemoveRange(newSize, count - newSize);
			}
			else if (newSize > count)
			{
				// Raising Capacity once up front avoids growing the backing array step by step
				// during AddRange.
				if (newSize > list.Capacity)
					list.Capacity = newSize;

				list.AddRange(Enumerable.Repeat(itemToRepeat, newSize - count));
			}
		}

		/// <summary>
		/// Resizes this list to given size if it is smaller than that. Fills spees by <code>default(T)</code>.
		/// </summary>
		public static void Expand<T>(this List<T> list, int newSize)
		{
			if (list == null)
				throw new ArgumentNullException(nameof(list));

			// Only grows; a longer list is left unchanged.
			if (list.Count < newSize)
				list.Resize(newSize, default);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void AddIfNotExists<T>(this ICollection<T> list, T item)
		{
			if (!list.Contains(item))
				list.Add(item);
		}
		
		
		#region Sorted range search

		/// <summary>
		/// Gets an inclusive range of slice [left; right] indexes with values v inside borders of [v0; v1]. Both bordering values v0, v1 are included.
		/// </summary>
		/// <returns>Range of values or empty range if list is empty or range is not found.</returns>
		[PureAttribute]
		public static IntegerRange GetInclusiveIndexRange<T>(this List<T> sortedList, T t0, T t1, Comparer<T> comparer = null)
			where T : IComparable<T>
		{
			if (sortedList.Count == 0)
				return IntegerRange.Empty;

			comparer ??= Comparer<T>.Default;
			// t0 must not come after t1 under comparer, otherwise an ArgumentException is thrown.
			CheckSorted(t0, t1, comparer);

			var leftIndex = sortedList.GetLeftBracketIndex(t0, comparer);
			var rightIndex = sortedList.GetRightBracketIndex(t1, comparer);
			// BinarySearch may hit any of several equal items; widen to include all bordering ones.
			while (leftIndex > 0 && comparer.Compare(sortedList[leftIndex - 1], t0) == 0)
				leftIndex--;
			while (rightIndex >= 0 && rightIndex < sortedList.Count - 1 && comparer.Compare(sortedList[rightIndex + 1], t1) == 0)
				rightIndex++;

			// The brackets can lie outside the borders. For [1,3,5,7] with t0=2 and t1=6, left is
			// 0 and right is 3, so 1 and 7 are included. If t0 is below the first item or t1 is
			// above the last, a bracket is -1 and the result is empty.
			if (leftIndex >= 0 && rightIndex >= 0)
				return new IntegerRange(leftIndex, rightIndex+1);

			return IntegerRange.Empty;
		}
		
		/// <summary>
		/// Gets an inclusive range of slice [left; right] indexes with values v inside borders of [v0; v1] for reversed order list. Both bordering values v0, v1 are included.
		/// </summary>
		/// <returns>Range of values or empty range if list is empty or range is not found.</returns>
		[PureAttribute]
		public static IntegerRange GetInclusiveIndexRangeRev<T>(this List<T> sortedList, T t0, T t1) where T : IComparable<T>
		{
			return sortedList.GetInclusiveIndexRange(t0, t1, CreateReverseComparer<T>());
		}


		/// <returns>Index of value less or equal than <paramref name="t0"/>, or -1 if there's none</returns>
		[PureAttribute]
		public static int GetLeftBracketIndex<T>(this List<T> sortedList, T t0, Comparer<T> comparer = null) where T : IComparable<T>
		{
			comparer ??= Comparer<T>.Default;
			// Only the first two items are compared; BinarySearch assumes the whole list is sorted
			// by comparer.
			CheckSorted(sortedList, comparer);

			var index = sortedList.BinarySearch(t0, comparer);
			if (index < 0)
				return ~index - 1;
			return index;
		}
		
		/// <summary>
		/// Gets a left bracket index of <paramref name="t0"/> in a sorted list in reversed order.
		/// </summary>
		/// <returns>Index of the bracketing value, or -1 if there's none.</returns>
		[PureAttribute]
		public static int GetLeftBracketIndexRev<T>(this List<T> sortedList, T t0) where T : IComparable<T>
		{
			return sortedList.GetLeftBracketIndex(t0, CreateReverseComparer<T>());
		}
		
		
		/// <returns>Index of value greater or equal than <paramref name="t1"/>, or -1 if none is found</returns>
		[PureAttribute]
		public static int GetRightBracketIndex<T>(this List<T> sortedList, T t1, Comparer<T> comparer = null) where T : IComparable<T>
		{
			comparer ??= Comparer<T>.Default;
			CheckSorted(sortedList, comparer);

			var index = sortedList.BinarySearch(t1, comparer);
			if (index < 0)
			{
				// For [1,3,5], t1=4 gives 2. For t1=6 the insertion point equals Count, so the
				// result is -1.
				var leftBracketIndex = ~index;
				if (leftBracketIndex >= sortedList.Count)
					return -1;
				return leftBracketIndex;
			}
			// With duplicate values, BinarySearch may return any of the equal indexes, not
			// necessarily the first or last.
			return index;
		}

		/// <summary>
		/// Gets a right bracket index of <paramref name="t1"/> in a sorted list in reversed order.
		/// </summary>
		/// <returns>Index of the bracketing value, or -1 if none is found.</returns>
		[PureAttribute]
		public static int GetRightBracketIndexRev<T>(this List<T> sortedList, T t1) where T : IComparable<T>
		{
			return sortedList.GetRightBracketIndex(t1, CreateReverseComparer<T>());
		}

		
		[PureAttribute]
		public static Comparer<T> CreateReverseComparer<T>() where T : IComparable<T> => Comparer<T>.Create((a, b) => b.CompareTo(a));


		private static void CheckSorted<T>(List<T> sortedList, Comparer<T> comparer) where T : IComparable<T>
		{
			if (sortedList.Count >= 2)
				CheckSorted(sortedList[0], sortedList[1], comparer);
		}
		
		private static void CheckSorted<T>(T v0, T v1, Comparer<T> comparer) where T : IComparable<T>
		{
			if (comparer.Compare(v0, v1) > 0)
				throw new ArgumentException("Items are not properly sorted.", nameof(v0));
		}
		
		#endregion


		[PureAttribute]
		public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
		{
			for (var i = 0; i < list.Count; i++)
			{
				if (match(list[i]))
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Gets a range of items with indexes inclusively between given indexes, where i0 is not known to be smaller than i1.
		/// A helper function replacing borderline cases of GetRange(i0, i1-i0+1).
		/// </summary>
		/// <param name="i0">index of first element of the range</param>
		/// <param name="i1">index of last element of the range, inclusive; -1 means the end of the list</param>
		[PureAttribute]
		public static List<T> GetInclusiveRange<T>(this List<T> list, int i0, int i1)
		{
			// An empty list yields an empty result whatever the indexes.
			if (list.Count == 0)
				return new List<T>();

			// Any negative i1 means the last item, not only -1.
			if (i1 < 0)
				i1 = list.Count - 1;

			// GetRange throws if i0 is negative or i1 is past the end.
			if (i0 <= i1)
				return list.GetRange(i0, i1 - i0 + 1);
			
			// i0 > i1
			var result = new List<T>(i0 - i1+1);
			// Reverse order from i0 down to i1. For example, i0=4 and i1=1 gives the items at 4,
			// 3, 2, 1.
			for (var i = i0; i >= i1; i--)
				result.Add(list[i]);
			return result;
		}
	}
}
