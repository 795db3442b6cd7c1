/*
 * Moves between a list containing nulls and its compacted non-null form: FlattenNonNulls and
 * GetNonNullItems drop nulls and keep the order, SelectNonNullIndexes records where the non-null
 * items sit, and ExpandToNulls puts compacted values back at the non-null positions of an original
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

public static class ArrayExpansion
{
	#region Public functions
	[PublicAPI, MustUseReturnValue]
	public static List<T> FlattenNonNulls<T>(this IReadOnlyList<T?> array) where T : struct
	{
		if(array is null)
			throw new ArgumentNullException(nameof(array));
		// The capacity is the input count, the most the result can hold.
		var nonNullList = new List<T>(array.Count);
		for(var i = 0; i < array.Count; i++)
		{
			var value = array[i];
			if(value is not null)
				nonNullList.Add(value.Value);
		}
		return nonNullList;
	}

	[PublicAPI, MustUseReturnValue]
	public static List<T> FlattenNonNulls<T>(this IReadOnlyList<T?> array) where T : class
	{
		if(array is null)
			throw new ArgumentNullException(nameof(array));
		var nonNullList = new List<T>(array.Count);
		for(var i = 0; i < array.Count; i++)
		{
			var value = array[i];
			if(value is not null)
				nonNullList.Add(value);
		}
		return nonNullList;
	}

	[PublicAPI, MustUseReturnValue]
	public static T?[] ExpandToNulls<T, TOrig>(this IReadOnlyList<T> arrayToExpand, [NotNull, ItemCanBeNull]IReadOnlyList<TOrig?> originalArray) where T : struct
	{
		if(originalArray is null)
			throw new ArgumentNullException(nameof(originalArray));
		if(arrayToExpand is null)
			throw new ArgumentNullException(nameof(arrayToExpand));
		if(arrayToExpand.Count > originalArray.Count)
			throw new ArgumentOutOfRangeException(nameof(arrayToExpand), "Array to be expanded is longer than the source originalArray.");
		// The result always has the original's length.
		var expandedArr = new T?[originalArray.Count];
		for(int i = 0, j = 0; i < originalArray.Count; i++)
		{
			// j advances only at non-null positions; for example, original [a, null, b] with [x,
			// y] gives [x, null, y]. arrayToExpand must hold a value for every non-null original
			// entry, and any items beyond that are ignored.
			expandedArr[i] = (originalArray[i] is null ? null : arrayToExpand[j++]);
		}
		return expandedArr;
	}


	[PublicAPI, MustUseReturnValue]
	public static T?[] ExpandToNulls<T, TOrig>(this IReadOnlyList<T?> arrayToExpand, [NotNull, ItemCanBeNull] IReadOnlyList<TOrig?> originalArray) where T : struct
	{
		if(originalArray is null)
			throw new ArgumentNullException(nameof(originalArray));
		if(arrayToExpand is null)
			throw new ArgumentNullException(nameof(arrayToExpand));
		if(arrayToExpand.Count > originalArray.Count)
			throw new ArgumentOutOfRangeException(nameof(arrayToExpand), "Array to be expanded is longer than the source originalArray.");
		var expandedArr = new T?[originalArray.Count];
		for(int i = 0, j = 0; i < originalArray.Count; i++)
		{
			// arrayToExpand may itself hold nulls, which are copied through, so a non-null
			// original slot can still come out null.
			expandedArr[i] = (originalArray[i] is null ? null : arrayToExpand[j++]);
		}
		return expandedArr;
	}

	/// <summary>
	/// In this reference-type form the original list has the same element type as the values being
	/// placed back.
	/// </summary>
	[PublicAPI, MustUseReturnValue]
	public static T?[] ExpandToNulls<T>(this IReadOnlyList<T> arrayToExpand, IReadOnlyList<T?> originalArray) where T : class
	{
		if(originalArray is null)
			throw new ArgumentNullException(nameof(originalArray));
		if(arrayToExpand is null)
			throw new ArgumentNullException(nameof(arrayToExpand));
		if(arrayToExpand.Count > originalArray.Count)
			throw new ArgumentOutOfRangeException(nameof(arrayToExpand), "Array to be expanded is longer than the source originalArray.");
		var expandedArr = new T?[originalArray.Count];
		for(int i = 0, j = 0; i < originalArray.Count; i++)
		{
			expandedArr[i] = (originalArray[i] is null ? null : arrayToExpand[j++]);
		}
		return expandedArr;
	}

	[PublicAPI, MustUseReturnValue]
	public static List<int> SelectNonNullIndexes<T>(this IReadOnlyList<T?> items) where T : struct
	{
		if(items is null)
			throw new ArgumentNullException(nameof(items));
		// Indexes come out in ascending order, matching the order of the FlattenNonNulls output,
		// so position k pairs the k-th compacted value with its original index.
		var indexesList = new List<int>(items.Count);
		for(var i = 0; i < items.Count; i++)
		{
			// For example, [null, 5, null, 7] yields [1, 3].
			if(items[i].HasValue)
				indexesList.Add(i);
		}
		return indexesList;
	}

	[PublicAPI, MustUseReturnValue]
	public static List<int> SelectNonNullIndexes<T>(this IReadOnlyList<T?> items) where T : class
	{
		if(items is null)
			throw new ArgumentNullException(nameof(items));
		var indexesList = new List<int>(items.Count);
		for(var i = 0; i < items.Count; i++)
		{
			if(items[i] is not null)
				indexesList.Add(i);
		}
		return indexesList;
	}

	[PublicAPI]
	[MustUseReturnValue, Pure]
	public static List<T> GetNonNullItems<T>(this IReadOnlyList<T?> items) where T: struct
	{
		// Gives the same result as the struct FlattenNonNulls, but without its up-front null check
		// on the list.
		var nonNullList = new List<T>(items.Count);
		for(var i = 0; i < items.Count; i++)
		{
			var value = items[i];
			if(value is not null)
				nonNullList.Add(value.Value);
		}
		return nonNullList;
	}
	#endregion
}
