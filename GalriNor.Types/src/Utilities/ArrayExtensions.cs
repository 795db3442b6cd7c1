/*
 * Row-major helpers for 2D, jagged and flat arrays: they read dimensions, flatten, reshape and map
 * arrays, rotate or shift contents in place, collect non-null values from a rectangular window,
 * and copy or convert collections with fast paths chosen by the source's concrete type. Flattening
 * and reshaping share one layout, where element [i, j] sits at flat index i * columns + j, so To1D
 * and To2D with the same width reverse each other. UseOrAlloc lets ConvertAllToArray either fill a
 * caller buffer or allocate one.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using GalriNor.Types.Geometry;

using JetBrains.Annotations;

namespace GalriNor.Types.Utilities;

[PublicAPI]
public static class ArrayExtensions
{
	#region Public functions
	[Pure, MustUseReturnValue]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int RowCount<T>(this T[,] arr2D) => arr2D.GetLength(0);

	[Pure, MustUseReturnValue]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int ColumnCount<T>(this T[,] arr2D) => arr2D.GetLength(1);

	/// <summary>
	/// A null buffer is replaced by a new array of len items; a supplied one must have exactly len
	/// items or it is rejected, never resized.
	/// </summary>
	[Pure, MustUseReturnValue]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static T[] UseOrAlloc<T>(this T[]? arr, int len)
	{
		if(arr is null)
			return new T[len];
		if(arr.Length != len)
			throw new ArgumentOutOfRangeException(nameof(arr.Length), $"Supplied array must have {len} items.");
		return arr;
	}

	[Pure, MustUseReturnValue]
	public static T[] To1D<T>(this T[,] arr2D)
	{
		if(arr2D is null)
			throw new ArgumentNullException(nameof(arr2D));
		var rowCount = arr2D.RowCount();
		var colCount = arr2D.ColumnCount();
		var arrTarget = new T[rowCount * colCount];
		for(var i = 0; i < rowCount; i++)
		{
			// Row i begins at i * colCount; for example, in a 2x3 array [1, 2] lands at 5.
			var idx0 = i * colCount;
			for(var j = 0; j < colCount; j++)
			{
				arrTarget[idx0 + j] = arr2D[i, j];
			}
		}
		return arrTarget;
	}

	[Pure, MustUseReturnValue]
	public static TT[,] Map<T, TT>(this T[,] arr2D, Func<T, TT> mapFunc)
	{
		if(arr2D is null)
			throw new ArgumentNullException(nameof(arr2D));
		var rowCount = arr2D.RowCount();
		var colCount = arr2D.ColumnCount();
		var arrTarget = new TT[rowCount, colCount];
		for(var i = 0; i < rowCount; i++)
		{
			for(var j = 0; j < colCount; j++)
			{
				// mapFunc runs once per element in row-major order, and the result keeps the
				// input's shape.
				arrTarget[i, j] = mapFunc(arr2D[i, j]);
			}
		}
		return arrTarget;
	}

	[Pure, MustUseReturnValue]
	public static TT[] To1D<T, TT>(this T[,] arr2D, Func<T, TT> mapFunc)
	{
		if(arr2D is null)
			throw new ArgumentNullException(nameof(arr2D));
		var rowCount = arr2D.RowCount();
		var colCount = arr2D.ColumnCount();
		var arrTarget = new TT[rowCount * colCount];
		for(var i = 0; i < rowCount; i++)
		{
			var idx0 = i * colCount;
			for(var j = 0; j < colCount; j++)
			{
				arrTarget[idx0 + j] = mapFunc(arr2D[i, j]);
			}
		}
		return arrTarget;
	}

	/// <summary>
	/// Creates a 1D list from the 2D array using the mapping function, where null values are skipped.
	/// </summary>
	/// <typeparam name="T">Array item type.</typeparam>
	/// <typeparam name="TT">The type of resultant items.</typeparam>
	/// <param name="arr2D">2D array instance.</param>
	/// <param name="mapFunc">Mapping function from 2D array items to nullable list items. If the value is null, it is skipped during the transformation process.</param>
	/// <returns>List of mapped items.</returns>
	[Pure, MustUseReturnValue]
	public static List<TT> To1DList<T, TT>(this T[,] arr2D, Func<int, int, TT?> mapFunc) where TT : struct
	{
		if(arr2D is null)
			throw new ArgumentNullException(nameof(arr2D));
		var rowCount = arr2D.RowCount();
		var colCount = arr2D.ColumnCount();
		var arrTarget = new List<TT>();
		for(var i = 0; i < rowCount; i++)
		{
			for(var j = 0; j < colCount; j++)
			{
				// mapFunc is given row and column indexes, not elements, so arr2D supplies only
				// the loop bounds.
				var mRes = mapFunc(i, j);
				if(mRes is not null)
					arrTarget.Add(mRes.Value);
			}
		}
		return arrTarget;
	}

	[Pure, MustUseReturnValue]
	public static T[,] To2D<T>(this IReadOnlyList<T> arr1D, int width, int height)
	{
		if(arr1D is null)
			throw new ArgumentNullException(nameof(arr1D));
		// width is the column count and height the row count; with width 3 and height 2 the list
		// needs 6 items, and item 4 goes to [1, 1].
		var targetLength = height * width;
		if(arr1D.Count != targetLength)
			throw new ArgumentException(@"Array must have appropriate length.", nameof(arr1D));
		var arr2DTarget = new T[height, width];
		for(var i = 0; i < height; i++)
		{
			var idx0 = i * width;
			for(var j = 0; j < width; j++)
			{
				arr2DTarget[i, j] = arr1D[idx0 + j];
			}
		}
		return arr2DTarget;
	}

	/// <summary>
	/// Rotates left by one, so [a, b, c, d] becomes [b, c, d, a]; lengths up to three use direct
	/// assignments.
	/// </summary>
	public static void CycleBackToFront<T>(this T[] arr)
	{
		var arrLength = arr.Length;
		if(arrLength <= 1)
			return;
		if(arrLength == 2)
		{
			var val0 = arr[0];
			(arr[0], arr[1]) = (arr[1], val0);
			return;
		}

		if(arrLength == 3)
		{
			var val0 = arr[0];
			arr[0] = arr[1];
			arr[1] = arr[2];
			arr[2] = val0;
			return;
		}
		var item = arr[0];
		// Array.Copy handles the overlapping source and destination within the same array, so the
		// shift does not overwrite unread items.
		Array.Copy(arr, 1, arr, 0, arrLength - 1);
		arr[arrLength - 1] = item;
	}


	public static void ShiftRowsBackToFront<T>(this T[,] arr, bool clear = true)
	{
		var rowCount = arr.RowCount();
		var colCount = arr.ColumnCount();
		if(rowCount == 0 || colCount == 0)
			return;
		// Array.Copy treats a 2D array as row-major flat storage, so copying from offset colCount
		// moves every row up by one; for example, rows A, B, C become B, C, C.
		Array.Copy(arr, colCount, arr, 0, (rowCount - 1) * colCount);
		if(clear)
			Array.Clear(arr, (rowCount - 1) * colCount, colCount);
	}

	[Pure]
	public static T[] CreateNonNullArrayFrom<T>(this T?[][] vs, IntegerRange iRange, IntegerRange jRange, int excludeI = -1, int excludeJ = -1) where T : struct
	{
		// Fast copy to 1D array
		var vsLength = vs.Length;
		if(vsLength == 0)
			return Array.Empty<T>();
		// The buffer size assumes each inner array is as long as vs[0].
		var reduceLength = vs[0].Length * vsLength;
		var destIndex = 0;
		var destArr = new T[reduceLength];
		// Both ranges are walked from Start up to but not including End.
		for (var i = iRange.Start; i < iRange.End; i++)
		{
			var v = vs[i];
			for(var j = jRange.Start; j < jRange.End; j++)
			{
				// Only the single cell matching both excludeI and excludeJ is skipped; the -1
				// defaults skip nothing for non-negative ranges.
				if(i == excludeI && j == excludeJ)
					continue;
				var val = v[j];
				if(val is not null)
					destArr[destIndex++] = val.Value;
			}
		}

		// When every slot was filled the buffer is returned as is; otherwise the filled prefix is
		// copied into an exact-length array.
		if(destIndex == reduceLength)
			return destArr;
		var resizedArr = new T[destIndex];
		Array.Copy(destArr, resizedArr, destIndex);
		return resizedArr;
	}

	[Pure]
	public static T[] CreateNonNullArrayFrom<T>(this T?[,] vs, IntegerRange iRange, IntegerRange jRange, int excludeI = -1, int excludeJ = -1) where T : struct
	{
		// Fast copy to 1D array
		var destIndex = 0;
		// vs.Length of a 2D array is the total element count, the largest number of values the
		// window can yield.
		var destArr = new T[vs.Length];
		for(var i = iRange.Start; i < iRange.End; i++)
		{
			for(var j = jRange.Start; j < jRange.End; j++)
			{
				if(i == excludeI && j == excludeJ)
					continue;
				var val = vs[i, j];
				if(val is not null)
					destArr[destIndex++] = val.Value;
			}
		}

		if(destIndex == vs.Length)
			return destArr;
		var resizedArr = new T[destIndex];
		Array.Copy(destArr, resizedArr, destIndex);
		return resizedArr;
	}

	public static void CopyTo2<T>(this IReadOnlyCollection<T> src, T[] dest)
	{
		// The destination must be exactly as long as the source.
		if(src.Count != dest.Length)
			throw new ArgumentOutOfRangeException(nameof(dest.Length));
		if(src is T[] srcArr)
		{
			Array.Copy(srcArr, dest, srcArr.Length);
			return;
		}
		// This check comes before IReadOnlyList, so collections offering their own CopyTo use it
		// instead of element-by-element indexing.
		if(src is ICollection<T> srcCol)
		{
			srcCol.CopyTo(dest, 0);
			return;
		}
		if(src is IReadOnlyList<T> srcList)
		{
			for(var i = 0; i < src.Count; i++)
			{
				dest[i] = srcList[i];
			}
			return;
		}
		// IReadOnlyCollection<T>
		var k = 0;
		foreach(var item in src)
		{
			dest[k++] = item;
		}
	}

	public static void CopyTo2<T>(this IReadOnlyCollection<T> src, int sourceIndex, T[] dest, int destinationIndex, int length)
	{
		// Both start indexes must lie inside their collections even when length is zero, so an
		// empty source or destination always throws.
		if(sourceIndex < 0 || sourceIndex >= src.Count)
			throw new ArgumentOutOfRangeException(nameof(sourceIndex), "Index is out of source collection bounds.");
		if(destinationIndex < 0 || destinationIndex >= dest.Length)
			throw new ArgumentOutOfRangeException(nameof(destinationIndex), "Index is out of destination array bounds.");
		if(length < 0)
			throw new ArgumentOutOfRangeException(nameof(length), "Length cannot be negative.");
		if(sourceIndex + length > src.Count)
			throw new ArgumentOutOfRangeException(nameof(sourceIndex), "Source index and length are out of source collection bounds.");
		if(destinationIndex + length > dest.Length)
			throw new ArgumentOutOfRangeException(nameof(destinationIndex), "Destination index and length are out of destination array bounds.");

		if(src is T[] srcArr)
		{
			Array.Copy(srcArr, sourceIndex, dest, destinationIndex, length);
			return;
		}
		if(src is IReadOnlyList<T> srcList)
		{
			for(var i = 0; i < length; i++)
			{
				dest[i + destinationIndex] = srcList[i + sourceIndex];
			}
		}
		else
		{
			// IReadOnlyCollection<T>
			var j = 0;
			var i = 0;
			// Plain enumeration skips the first sourceIndex items, then copies until length items
			// are written.
			foreach(var item in src)
			{
				if(i >= sourceIndex)
				{
					if(j >= length)
						break;
					dest[j + destinationIndex] = item;
					j++;
				}
				i++;
			}
		}
	}

	[MustUseReturnValue]
	public static TOutput[] ConvertAllToArray<TInput, TOutput>(this IReadOnlyCollection<TInput> src, Func<TInput, TOutput> converter, TOutput[]? dest = null)
	{
		// A wrong-length dest throws before any conversion is run.
		dest = dest.UseOrAlloc(src.Count);
		if(src is TInput[] srcArr)
		{
			var len = srcArr.Length;
			for(var i = 0; i < len; i++)
				dest[i] = converter(srcArr[i]);
		}
		else if(src is IReadOnlyList<TInput> srcList)
		{
			var len = srcList.Count;
			for(var i = 0; i < len; i++)
				dest[i] = converter(srcList[i]);
		}
		else
		{
			// IReadOnlyCollection<T>
			var i = 0;
			foreach(var item in src)
			{
				dest[i++] = converter(item);
			}
		}
		return dest;
	}

	/// <summary>Sums <see cref="Double"/> items as they are mapped by the supplied function.</summary>
	/// <param name="src">The source array.</param>
	/// <param name="map">Mapping function.</param>
	/// <returns>Mapped sum of the <paramref name="src"/> array.</returns>
	[Pure, MustUseReturnValue]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double SumWithFunc(this double[] src, Func<double, double> map)
	{
		// Items are summed in index order from 0.0, so an empty array gives 0.
		var acc = 0.0;
		for(int i = 0, length = src.Length; i < length; i++)
		{
			acc += map(src[i]);
		}
		return acc;
	}
	#endregion
}
