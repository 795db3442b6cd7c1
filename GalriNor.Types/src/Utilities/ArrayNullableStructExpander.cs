/*
 * Splits a list of nullable structs once into its non-null values plus maps between the two index
 * spaces, so work can run on the compacted values and its results can be spread back to the
 * original layout. ExpandToNullableArray reads OriginalArray to decide, position by position,
 * whether to take the next compacted value or leave null. The array-returning overloads allocate
 * the output and delegate to the filling ones. The non-generic Create lets the element type be
 * inferred.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

[PublicAPI]
public class ArrayNullableStructExpander<T> where T : struct
{
	#region Public properties
	public IReadOnlyList<T?> OriginalArray { get; }
	public IReadOnlyList<int?> OriginalIndexes { get; }
	public int NonNullCount => NonNullArray.Count;
	public IReadOnlyList<T> NonNullArray { get; }
	public IReadOnlyList<int> NonNullIndexes { get; }
	#endregion
	#region Construction
	public ArrayNullableStructExpander(IReadOnlyList<T?> originalArray)
	{
		OriginalArray = originalArray ?? throw new ArgumentNullException(nameof(originalArray));
		var originalIndexes = new int?[originalArray.Count];
		var nonNullArray = new List<T>(originalArray.Count);
		var nonNullIndexes = new List<int>(originalArray.Count);
		// For example, [null, 4, null, 9] gives OriginalIndexes [null, 0, null, 1], NonNullArray
		// [4, 9] and NonNullIndexes [1, 3].
		for(int i = 0, j = 0; i < originalArray.Count; i++)
		{
			var value = originalArray[i];
			if(value is not null)
			{
				originalIndexes[i] = j++;
				nonNullArray.Add(value.Value);
				nonNullIndexes.Add(i);
			}
			else
				originalIndexes[i] = null;
		}
		OriginalIndexes = originalIndexes;
		NonNullArray = nonNullArray;
		NonNullIndexes = nonNullIndexes;
	}
	#endregion
	#region Public functions
	public void ExpandToNullableArray(IReadOnlyList<T> nonNullArray, IList<T?> expandedArray)
	{
		if(nonNullArray is null)
			throw new ArgumentNullException(nameof(nonNullArray));
		if(expandedArray is null)
			throw new ArgumentNullException(nameof(expandedArray));
		// Counts must match exactly: one value per non-null original entry and one output slot per
		// original entry.
		if(nonNullArray.Count != NonNullArray.Count)
			throw new ArgumentOutOfRangeException(nameof(nonNullArray));
		if(expandedArray.Count != OriginalArray.Count)
			throw new ArgumentOutOfRangeException(nameof(expandedArray));

		for(int i = 0, j = 0; i < expandedArray.Count; i++)
		{
			// Nulls are decided from OriginalArray, so it must not change after construction or
			// the counts checked above no longer hold.
			expandedArray[i] = OriginalArray[i] is null ? null : nonNullArray[j++];
		}
	}

	[Pure]
	public T?[] ExpandToNullableArray(IReadOnlyList<T> nonNullArray)
	{
		var expandedArray = new T?[OriginalArray.Count];
		ExpandToNullableArray(nonNullArray, expandedArray);
		return expandedArray;
	}

	/// <summary>
	/// Places reference-type results, such as objects computed per non-null value, using the same
	/// null pattern.
	/// </summary>
	public void ExpandToNullableArray<TC>(IReadOnlyList<TC> nonNullArray, IList<TC?> expandedArray) where TC : class
	{
		if(nonNullArray is null)
			throw new ArgumentNullException(nameof(nonNullArray));
		if(expandedArray is null)
			throw new ArgumentNullException(nameof(expandedArray));
		if(nonNullArray.Count != NonNullArray.Count)
			throw new ArgumentOutOfRangeException(nameof(nonNullArray));
		if(expandedArray.Count != OriginalArray.Count)
			throw new ArgumentOutOfRangeException(nameof(expandedArray));

		for(int i = 0, j = 0; i < expandedArray.Count; i++)
		{
			expandedArray[i] = OriginalArray[i] is null ? null : nonNullArray[j++];
		}
	}

	[Pure]
	public TC?[] ExpandToNullableArray<TC>(IReadOnlyList<TC> nonNullArray) where TC : class
	{
		var expandedArray = new TC?[OriginalArray.Count];
		this.ExpandToNullableArray(nonNullArray, expandedArray);
		return expandedArray;
	}
	#endregion
}

[PublicAPI]
public static class ArrayNullableStructExpander
{
	#region Public functions
	[Pure]
	public static ArrayNullableStructExpander<T> Create<T>(IReadOnlyList<T?> originalArray) where T : struct => new(originalArray);
	#endregion
}
