using JetBrains.Annotations;

// ReSharper disable NotNullMemberIsNotInitialized

namespace GalriNor.Types.Grid
{
    /// <summary>
    /// Interface to a one-dimensional grid segment (row or column) within a grid,
    /// with array entry retrieval/assignment by index.
    /// </summary>
    /// <typeparam name="T">The type of array elements.</typeparam>
    public interface IGridSegment<T> where T : struct
    {
        #region Fields and Properties

        /// <summary>Gets the grid data array offset used to access the first element in this segment in memory.</summary>
        int Offset { get;}

        /// <summary>Gets the grid data array stride used to access all elements in this segment in memory.</summary>
        int Stride { get; }

        /// <summary>Gets the number of grid elements this segment holds.</summary>
        int Count { get; }

        /// <summary>Returns the grid data that underlies this segment.</summary>
        /// <remarks>Be careful with this!</remarks>
        T[] GetData();

        /// <inheritdoc cref="IGridDataView{T}.this"/>
        T this[int i] { get; set; }

        //-//

        /// <inheritdoc cref="IGridDataView{T}.SetAll"/>
        void SetAll(T value = default);

        #endregion
    }
}
