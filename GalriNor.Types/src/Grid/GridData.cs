using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

/// <summary>
/// Class implementing the <see cref="IGridDataView{T}"/> on a base array <see cref="_data"/> with linear indexing of items.
/// Neither disposable nor reference countable, therefore simple.
/// </summary>
/// <typeparam name="T">Element type of the grid.</typeparam>
[DataContract(
    Name = nameof(GridData<double>),
    Namespace = "")]
[KnownType(typeof(ImageDataB))]
[KnownType(typeof(MatrixDataF))]
[KnownType(typeof(MatrixDataD))]
public abstract class GridData<T> : IGridDataView<T> where T : struct
{
    #region Fields and propeties

    [DataMember(Name = "Data", IsRequired = true)]
    private readonly T[] _data;

    public int Width => Size.Width;

    public int Height => Size.Height;

    [DataMember(Name = nameof(Size), IsRequired = true)]
    public Size2I Size { get; private set; }

    [Obsolete("Use Area instead.")]
    public int Length => Size.Length;

    public int Area => Size.Area;

    [DataMember(Name = nameof(Name), IsRequired = false, EmitDefaultValue = false)]
    public string Name { get; set; }

    #endregion

    #region Constructors

    protected GridData(Size2I size)
    {
        Size = size;

        // A new managed array is zeroed, so a new instance always starts out cleared.
        _data = new T[size.Area];
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public T[] GetData()
    {
        // The internal array itself is returned, so changes made through it show up in this
        // object.
        return _data;
    }

    /// <summary>
    /// Gets the offset from (0, 0).
    /// </summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    /// <returns>Linear index.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public int GetOffset(int x, int y)
        => (y * Width) + x;

    public T this[int x, int y]
    {
        get => _data[GetOffset(x, y)];
        set => _data[GetOffset(x, y)] = value;
    }

    /// <summary>
    /// Sets all items to default or given value.
    /// </summary>
    public void SetAll(T value = default)
    {
        if (value.Equals(default(T)))
            Array.Clear(GetData(), 0, Area);
        else
        {
            T[] data = GetData(); // [thread safety]
            for (int i = 0; i < Area; ++i)
                data[i] = value;
        }
    }

    /// <summary>
    /// Copies the items from this image to destination.
    /// </summary>
    /// <remarks>Fast copying without locks.</remarks>
    public void CopyToGrid(Grid<T> destinationGrid)
    {
        if (destinationGrid == null)
            throw new ArgumentNullException(nameof(destinationGrid));

        if (destinationGrid.Size != Size)
            throw new ArgumentException("destinationGrid must have the same dimensions.", nameof(destinationGrid));

        Array.Copy(GetData(), destinationGrid.GetData(), Area);
    }

    /// <summary>
    /// Copies the items from source image to this object.
    /// </summary>
    /// <remarks>Fast copying without locks.</remarks>
    public void UpdateFromGrid(Grid<T> sourceGrid)
    {
        if (sourceGrid == null)
            throw new ArgumentNullException(nameof(sourceGrid));

        if (sourceGrid.Size != Size)
            throw new ArgumentException("sourceGrid must have the same dimensions.", nameof(sourceGrid));

        Array.Copy(sourceGrid.GetData(), GetData(), Area);
    }

    /// <summary>
    /// Gets a copy of the internal data as a new array.
    /// </summary>
    [Pure]
    public T[] ToArray()
    {
        var array = new T[Area];
        CopyToArray(array);
        return array;
    }

    /// <summary>
    /// Copies the internal data to the destination array.
    /// </summary>
    /// <param name="destArray">dest array, must have the same length.</param>
    public void CopyToArray(T[] destArray)
    {
        if (destArray == null)
            throw new ArgumentNullException(nameof(destArray));

        // Unlike Grid, a short array here raises InvalidOperationException rather than
        // ArgumentOutOfRangeException.
        if (destArray.Length < Area)
            throw new InvalidOperationException($"Destination array must have at least {Area} items.");

        Array.Copy(GetData(), destArray, Area);
    }

    /// <summary>
    /// Fills items from the source array.
    /// </summary>
    /// <param name="sourceArray">The source array. Must have the same length as the image.</param>
    public void UpdateFromArray(T[] sourceArray)
    {
        if (sourceArray == null)
            throw new ArgumentNullException(nameof(sourceArray));

        if (sourceArray.Length < Area)
            throw new InvalidOperationException($"Source array must have at least {Area} items.");

        Array.Copy(sourceArray, GetData(), Area);
    }

    #endregion

    public override string ToString()
        => $"[{Name}] {nameof(GridData<T>)}<{typeof(T).Name}> {Size}";
}
