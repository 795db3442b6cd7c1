using System;
using JetBrains.Annotations;
using GalriNor.Types.Geometry;

// ReSharper disable NotNullMemberIsNotInitialized


namespace GalriNor.Types.Grid
{
	/// <summary>
	/// Interface for IGridView&lt;T&gt; that extends IGridDataView&lt;T&gt;
	/// with read-only-to-read-write directional row/column alias access.
	/// </summary>
	/// <typeparam name="T">The type of data values contained in the grid.</typeparam>
	/// <remarks>
	/// This interface builds upon IGridDataView&lt;T&gt; to provide read operations
	/// some variants add specialized features for alias access patterns and data copying.
	/// Writable variants provide cloning and clipped copying capabilities. Derived interfaces
	/// may add additional functionality for specific use cases.
	/// </remarks>
	public interface IGridView<T> : IGridDataView<T> where T : struct
	{
		/// <summary>Returns a row from the grid as an alias object.</summary>
		/// <returns>The requested row alias.</returns>
		GridSegmentAlias<T> GetRowAlias(int yRow);

		/// <summary>Returns a copy of a row from the grid.</summary>
		/// <returns>The requested row copy.</returns>
		/// <remarks>If <paramref name="row"/> is not null it gets checked and used for the result.
		/// Each time creation of a new array can be skipped through recycling and reusing application of a row variable.</remarks>
		T[] GetRowCopy(int yRow, T[] row = null);

		/// <summary>Returns a column from the grid as an alias object.</summary>
		/// <returns>The column.</returns>
		GridSegmentAlias<T> GetColumnAlias(int xColumn);

		/// <summary>Returns a copy of a column from the grid.</summary>
		/// <returns>The column copy.</returns>
		/// <remarks>If <paramref name="column"/> is not null it gets checked and used for the result.
		/// Each time creation of a new array can be skipped through recycling and reusing application of a column variable.</remarks>
		T[] GetColumnCopy(int xColumn, T[] column = null);

		/// <summary>Gets a sub-grid alias of this instance.</summary>
		/// <param name="roi">Rectangular region of interest in this instance.</param>
		/// <returns>Sub-grid alias using this instance's data.</returns>
		SubGridAlias<T> GetSubGridAlias(Rectangle2I roi);

		//-//

		/// <summary>Gets a deep copy of this instance.</summary>
		[Pure] Grid<T> ToDeepCopy();

		/// <summary>Copies this instance to the provided target address.</summary>
		/// <param name="destPtr">The pointer to copy to.</param>
		/// <param name="destByteStride">The byte-stride to use for destination elements.</param>
		/// <remarks>Note: This instance will use it's own byte-stride. Null elements are not written at all.
		/// There is no check performed if the destination structure has enough data elements, memory, or executable rights in it's range.</remarks>
		void CopyToIntPtr(IntPtr destPtr, int destByteStride);

		/// <summary>Copies the provided source target address into this instance.</summary>
		/// <param name="srcPtr">The pointer to copy from.</param>
		/// <param name="srcByteStride">The byte-stride to use for source elements.</param>
		/// <remarks>Note: This instance will use it's own byte-stride. Null elements are not read at all.
		/// There is no check performed if the source structure has enough data elements, memory, or executable read rights in it's range.</remarks>
		void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride);
	}
}
