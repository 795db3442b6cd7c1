/*
 * Exposes one row of a 2D array as a fixed-length list view without copying: the indexer,
 * enumeration, IndexOf and CopyTo all go straight to the underlying array, while every
 * size-changing member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

public static class Array2DRowAliasExtensions
{
	#region Public functions
	[MustUseReturnValue]
	public static Array2DRowAlias<T> GetRowAlias<T>(this T[,] array, int rowIndex) => new(rowIndex, array);
	#endregion
}

[PublicAPI]
public readonly struct Array2DRowAlias<T> : IList<T>, IReadOnlyList<T>
{
	#region Private fields
	private readonly int _rowIndex;
	private readonly T[,] _array;
	#endregion
	#region Construction
	public Array2DRowAlias(int rowIndex, T[,] array)
	{
		this._rowIndex = rowIndex;
		this._array = array ?? throw new ArgumentNullException(nameof(array));
		Count = array.GetLength(1);
		// Casting to uint turns a negative row into a huge value, so one comparison rejects both
		// negative and too-large rows; for example, -1 becomes 4294967295.
		if((uint)rowIndex >= _array.GetLength(0))
			throw new ArgumentOutOfRangeException(nameof(rowIndex));
	}
	#endregion
	#region Overridden or got functions
	/// <summary>
	/// The column count of the array, fixed at construction.
	/// </summary>
	public int Count { get; }

	/// <summary>
	/// Elements can be written even though the size is fixed.
	/// </summary>
	public bool IsReadOnly => false;

	/// <summary>
	/// The column index is not checked here; an out-of-range one fails in the array access itself.
	/// </summary>
	public T this[int index] { get => _array[_rowIndex, index]; set => _array[_rowIndex, index] = value; }

	public IEnumerator<T> GetEnumerator()
	{
		for(var i = 0; i < Count; i++)
			yield return _array[_rowIndex, i];
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public void Add(T item) => throw new NotSupportedException();

	public void Clear() => throw new NotSupportedException();

	public bool Contains(T item) => IndexOf(item) >= 0;

	public void CopyTo(T[] array, int arrayIndex)
	{
		if(array is null)
			throw new ArgumentNullException(nameof(array));
		var colCount = _array.GetLength(1);
		// The destination must have room for one row starting at arrayIndex.
		if(arrayIndex < 0)
			throw new ArgumentOutOfRangeException(nameof(arrayIndex));
		if(array.Length - arrayIndex < colCount)
			throw new ArgumentException("Destination array is too short to hold the row at the given index.");
		for(var i = 0; i < colCount; i++)
		{
			array[arrayIndex + i] = _array[_rowIndex, i];
		}
	}

	public bool Remove(T item) => throw new NotSupportedException();

	/// <summary>
	/// Returns the first matching column using the default equality comparer, or -1 when no column
	/// matches.
	/// </summary>
	public int IndexOf(T item)
	{
		var comparer = EqualityComparer<T>.Default;
		for(var i = 0; i < Count; i++)
		{
			if(comparer.Equals(_array[_rowIndex, i], item))
				return i;
		}
		return -1;
	}

	public void Insert(int index, T item) => throw new NotSupportedException();

	public void RemoveAt(int index) => throw new NotSupportedException();
	#endregion
}
