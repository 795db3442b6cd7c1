using JetBrains.Annotations;
using System;
using GalriNor.Types.Geometry;

// ReSharper disable NotNullMemberIsNotInitialized


namespace GalriNor.Types.Grid
{
	/// <summary>
	/// Abstraction for a 2D plane view into grid data (supporting random access).
	/// Exposes grid dimensions, coordinate offsets, and element access capabilities
	/// common to both global (<see cref="Grid{T}"/>) and sub-grid (<see cref="SubGridAlias{T}"/>) classes.
	/// Provides abstract methods for data access and data creation operations,
	/// which are implempented within derivetives of this interface.
	/// </summary>
	/// <remarks>
	/// Serves as the base interface for 2D grid operations, providing a consistent
	/// interface regardless of whether the implementation uses full grid data or
	/// a rectangular subset (sub-grid). Derived interfaces add specialized functionality.
	/// </remarks>
	/// <typeparam name="T">The type of elements stored in the grid.</typeparam>
	public interface IGridDataView<T> where T : struct
	{
		/// <summary>Gets the number of columns in the grid data accessible through this interface.</summary>
		/// <value>Column count (width) as int.</value>
		int Width { get; }

		/// <summary>Gets the number of rows in the grid data accessible through this interface.</summary>
		/// <value>Row count (height) as int.</value>
		int Height { get; }

		/// <summary>Gets the size of a 2D grid as struct.</summary>
		Size2I Size { get; }

		/// <summary>Gets the area (<see cref="Size2I"/><br/><c>width * height</c>) in grid elements.</summary>
		/// <value>The number of elements in the grid view.</value>
		/// <remarks>Both implementations must calculate consistent values based on their dimensions.</remarks>
		int Area { get; }

		/// <summary>Gets the size of the underlying storage array.</summary>
		/// <value>The total number of elements in the backing array: <c>size.width * size.height</c>.</value>
		/// <remarks>
		/// The array may be larger than what this view can access if dimensions have different alignment requirements.
		/// For full grids, this matches <see cref="Area"/>; for sub-grids, may exceed <see cref="Area"/> due to padding.
		/// </remarks>
		int Length { get; }

		//-//

		/// <summary>Returns the underlying 1-dimensional array backing this instance.</summary>
		/// <remarks>
		/// This method exposes the raw 1D array that contains all data, which is useful for interop with external systems or bulk operations. However:
		/// <br/>• Use this method with caution, as modifying the returned array may affect the grid state.
		/// <br/>• For sub-grid instances, the returned array contains more data than is visible via this interface's Width and Height properties
		/// </remarks>
		/// <returns>
		/// The underlying 1-dimensional array containing grid data. For full grids, this matches <see cref="Length"/> exactly.
		/// For sub-grids, may contain extra data beyond the visible subgrid area.
		/// </returns>
		[Pure] T[] GetData();

		/// <summary>Computes the 1-dimensional offset for specified 2D coordinates.</summary>
		/// <param name="x">X-coordinate of the point.</param>
		/// <param name="y">Y-coordinate of the point.</param>
		/// <returns>Offset of the point relative to this instance.</returns>
		/// <remarks>
		/// For <see cref="Grid{T}"/> the offset = <c>(y * width) + x</c>.<br/>
		/// For <see cref="SubGridAlias{T}"/> the offset = <c>(parent.Width * (parent.Height - (y + 1))) + (x + rect.X)</c>.
		/// </remarks>
		[Pure] int GetOffset(int x, int y);

		/// <summary>
		/// Gets or sets a value at the specified column and row in the grid/subgrid.
		/// </summary>
		/// <param name="x">Column index (0 at left).</param>
		/// <param name="y">Row index (0 at bottom).</param>
		/// <returns>The value at the specified coordinates.</returns>
		/// <exception cref="IndexOutOfRangeException">If x or y are out of range.</exception>
		T this[int x, int y] { get; set; }

		//-//

		/// <summary>
		/// Fills all elements in the grid segment with the specified value.
		/// A default value sets all elements to their default values.
		/// </summary>
		/// <param name="value">The value to assign to all elements.</param>
		void SetAll(T value = default);

		/// <summary>Converts this instance to a 2D array object.</summary>
		/// <returns>New 2D array object containing a copy of the grid data as [column, row].</returns>
		[Pure] T[] ToArray();

		/// <summary>Copies the provided 2D array object into this instance.</summary>
		/// <param name="destArray">Array object to copy in (as [column, row]).</param>
		void CopyToArray(T[] destArray);

		/// <summary>Copies the provided array object into this instance.</summary>
		/// <param name="sourceArray">Array object to copy out from (as [column, row]).</param>
		void UpdateFromArray(T[] sourceArray);
	}
}
