using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid;

/// <summary>
/// Class implementing the <see cref="IGridView{T}"/> on a base array <see cref="_data"/> with linear indexing of items.
/// It also implements  <see cref="IReferenceCountable{T}"/>.
/// </summary>
/// <typeparam name="T">Element type of the grid.</typeparam>
[DataContract(
    Name = "GenericGrid",
    Namespace = "")]
[KnownType(typeof(ImageB))]
[KnownType(typeof(ImageU16))]
[KnownType(typeof(MatrixF))]
[KnownType(typeof(MatrixD))]
public abstract class Grid<T> : IGridView<T>, IReferenceCountable<Grid<T>> where T : struct
{
    /// <summary>
    /// With a zero byte threshold every non-negative item count qualifies, so every grid built from
    /// a size rents its buffer from the pool.
    /// </summary>
    private const int MinArrayByteSizeForPool = 0;
    /// <summary>
    /// Item byte size comes from marshalling rules, and the native-memory copies use it to turn
    /// strides into items.
    /// </summary>
    private static readonly int ItemByteSize = MarshalExtender.GetMarshalItemByteSize<T>();
    private static readonly int MinItemsForArrayPool = MinArrayByteSizeForPool / ItemByteSize;

    public const int DefaultMaxGridLength = 1024*1024*32;
    public const int DefaultMaxGridsPerBucket = 32;

    private static ArrayPool<T> _arrayPool;

    /// <summary>
    /// The static constructor gives each closed generic type its own pool, so byte and float grids
    /// never share buffers.
    /// </summary>
    static Grid()
    {
        InitializePool();
    }

    /// <summary>
    /// Replacing the pool later leaves buffers rented from the old one to be returned to the new
    /// one; call this before any grid exists.
    /// </summary>
    public static void InitializePool(int maxGridLength = DefaultMaxGridLength, int maxGridsPerBucket = DefaultMaxGridsPerBucket)
    {
        // Rent may hand out an array longer than requested, so all copies and clears in this class
        // go by Area, not by the data length.
        _arrayPool = ArrayPool<T>.Create(maxGridLength, maxGridsPerBucket);
    }

    [Pure]
    public static BucketInfo[] GetArrayPoolStats()
    {
        return _arrayPool.GetStatistics();
    }

    #region Fields and propeties

    private object _thisLock = new object(); // Lock for interlocked operations
    /// <summary>
    /// The count starts at one because the creator holds the first reference; each Retain adds one
    /// and each Dispose takes one away.
    /// </summary>
    private int _referenceCount = 1; // = 1 at create

    [DataMember(Name = "Data", IsRequired = true)]
    private T[] _data;

    /// <summary>
    /// Only pool-rented buffers go back to the pool; caller-supplied and deserialized arrays stay
    /// with their owners.
    /// </summary>
    private bool _dataFromPool;

    public bool IsDisposed => _data == null;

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

    protected Grid(Size2I size, bool clearBuffer)
    {
        Size = size;

        // The rented buffer may hold data left by a previous user, so it is zeroed only when
        // clearBuffer is set.
        _data = GetDataFromPoolIfEligible(size.Area, out _dataFromPool);

        if (clearBuffer)
            SetAll();
    }

    /// <summary>
    /// The buffer is used as is, without a copy, so this grid and the caller see the same items.
    /// </summary>
    protected Grid(Size2I size, T[] buffer)
    {
        _data = buffer ?? throw new ArgumentNullException(nameof(buffer));
        Size = size;

        // A longer buffer is accepted; only the first Area items are used, in row-major order.
        if (buffer.Length < Area) // if same size it must be at least same
            throw new ArgumentOutOfRangeException(nameof(buffer), $"Buffer must have at least {Area} items.");

        _dataFromPool = false;
    }

    /// <summary>
    /// Rent returns an array at least itemCount long; smaller requests fall back to a plain array,
    /// which is never returned.
    /// </summary>
    private static T[] GetDataFromPoolIfEligible(int itemCount, out bool dataFromPool)
    {
        if (itemCount >= MinItemsForArrayPool)
        {
            dataFromPool = true;
            return _arrayPool.Rent(itemCount);
        }
        else
        {
            dataFromPool = false;
            return new T[itemCount];
        }
    }

    /// <summary>
    /// Set all fields of class properly, before deserialization.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext sc)
    {
        _thisLock = new object();
        _referenceCount = 1;
        // The deserialized array was not rented, so returning it to the pool would be wrong.
        _dataFromPool = false;
    }

    #endregion

    #region Methods

    [Pure]
    public abstract double SumRow(int yRow, int xColumn0, int count);

    [Pure]
    public abstract double SumColumn(int xColumn, int yRow0, int count);

    /// <summary>
    /// An equal size keeps the old buffer and its contents; a new size gets a buffer whose contents
    /// are undefined unless clearBuffer is set.
    /// </summary>
    public void Reallocate(Size2I size, bool clearBuffer = false)
    {
        if (IsDisposed)
            throw new ObjectDisposedException(ToString());

        bool equalSize;
        lock (_thisLock)
        {
            equalSize = (size == Size);
        }
        if (!equalSize)
        {
            T[] oldData;
            bool oldDataFromPool;
            // The new buffer is rented outside the lock so that the pool call does not hold up
            // other threads.
            T[] newBuffer = GetDataFromPoolIfEligible(size.Area, out bool newDataFromPool);

            lock (_thisLock)
            {
                oldData = _data;
                oldDataFromPool = _dataFromPool;

                _data = null;
                Size = size;
                _dataFromPool = newDataFromPool;
                _data = newBuffer;
            }

            // The old buffer goes back only after the swap, so no thread can read a buffer that is
            // already in the pool.
            ReturnBufferIfRented(oldData, oldDataFromPool);
        }

        if (clearBuffer)
            SetAll();
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public T[] GetData()
    {
        if (IsDisposed)
            throw new ObjectDisposedException(ToString());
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
        // Array.Clear writes zero bits, which is the same as default for the struct types used
        // here.
        if (value.Equals(default(T)))
            Array.Clear(GetData(), 0, Area);
        else
        {
            // The array is read once, so a Reallocate during the loop does not make the loop
            // switch buffers partway through.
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
    /// Gets a View at the specified row.
    /// </summary>
    /// <param name="yRow">The y row.</param>
    /// <returns>View.</returns>
    /// <remarks>The view is created without locking, so make sure you know what you are doing.</remarks>
    public GridSegmentAlias<T> GetRowAlias(int yRow)
        => GridSegmentAlias<T>.CreateRow(this, yRow);

    public T[] GetRowCopy(int yRow, T[] row = null)
    {
        if (row == null)
            row = new T[Width];

        // There is no bounds check on yRow beyond the array bounds; the row buffer must hold at
        // least Width items.
        Array.Copy(GetData(), GetOffset(0, yRow), row, 0, Width);

        return row;
    }

    /// <summary>
    /// Gets a columns view at the specified index.
    /// </summary>
    /// <param name="xColumn">The x column.</param>
    /// <returns>Column view.</returns>
    /// <remarks>The view is created without locking, so make sure you know what you are doing.</remarks>
    public GridSegmentAlias<T> GetColumnAlias(int xColumn)
        => GridSegmentAlias<T>.CreateColumn(this, xColumn);

    public T[] GetColumnCopy(int xColumn, T[] column = null)
    {
        if (column == null)
            column = new T[Height];

        var data = GetData();
        int w = Width;
        int h = Height;
        // The index steps by Width, moving one row down on each pass.
        for (int y = 0, i = GetOffset(xColumn, 0); y < h; ++y, i += w)
            column[y] = data[i];

        return column;
    }

    public SubGridAlias<T> GetSubGridAlias(Rectangle2I roi)
        => new SubGridAlias<T>(this, roi);

    [Pure]
    public Grid<T> ToDeepCopy()
    {
        // The copy is always a new grid of the same size, with its own buffer and its own
        // reference count of one.
        Grid<T> g = GridFactory.CreateByType<T>(Width, Height);
        g.Name = $"{Name}Copy";
        g.UpdateFromGrid(this);
        return g;
    }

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

        if (destArray.Length < Area)
            throw new ArgumentOutOfRangeException(nameof(destArray), $"Destination array must have at least {Area} items.");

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
            throw new ArgumentOutOfRangeException(nameof(sourceArray), $"Source array must have at least {Area} items.");

        Array.Copy(sourceArray, GetData(), Area);
    }

    public virtual void CopyToIntPtr(IntPtr destPtr, int destByteStride)
    {
        if (destByteStride < (Width * ItemByteSize))
            throw new ArgumentOutOfRangeException(nameof(destByteStride), "Stride is too short.");

        var data = GetData();
        // When rows are packed back to back in native memory, the whole grid is copied in one
        // call.
        if ((Width * ItemByteSize) == destByteStride)
            MarshalExtender.CopyToIntPtr(data, 0, destPtr, Area);
        else
        {
            // copyPos counts items and destPos counts bytes, because the stride is a byte value
            // while the array is indexed by item.
            for (int y = 0, copyPos = 0, destPos = 0; y < Height; ++y, copyPos += Width, destPos += destByteStride)
                MarshalExtender.CopyToIntPtr(data, copyPos, destPtr + destPos, Width);
        }
    }

    public virtual void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride)
    {
        if (srcByteStride < (Width * ItemByteSize))
            throw new ArgumentOutOfRangeException(nameof(srcByteStride), "Stride is too short.");

        var data = GetData();
        if ((Width * ItemByteSize) == srcByteStride)
            MarshalExtender.UpdateFromIntPtr(srcPtr, data, 0, Area);
        else
        {
            // srcPos counts bytes and copyPos counts items, for the same reason as in
            // CopyToIntPtr.
            for (int y = 0, copyPos = 0, srcPos = 0; y < Height; ++y, copyPos += Width, srcPos += srcByteStride)
                MarshalExtender.UpdateFromIntPtr(srcPtr + srcPos, data, copyPos, Width);
        }
    }

    public System.Collections.Generic.IEnumerable<GridKey<T>> AsRowEnumerable()
        => new GridEnumerable<T>(this);

    #endregion

    #region Reference count stuff

    /// <summary>
    /// Create reference <see cref="Retain"/>, and also add reference count when this method returns.
    /// </summary>
    /// <returns>The same instance where it was called.</returns>
    public Grid<T> Retain()
    {
        lock (_thisLock)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(ToString());

            ++_referenceCount;
        }
        return this;
    }

    /// <summary>
    /// Releases unmanaged and other disposable resources used by this object.
    /// </summary>
    /// <param name="disposing">True if called from Dispose.</param>
    /// <remarks>From Framework Design Guidelines: DO NOT make the parameterless
    /// Dispose method virtual. DO make the Dispose(bool) method virtual.</remarks>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        T[] dataToReturn = null;
        bool dataFromPool;
        lock (_thisLock)
        {
            if (IsDisposed)
                return;

            // A disposed grid returns early, so extra Dispose calls never push the count below
            // zero.
            --_referenceCount;
            if (_referenceCount == 0)
            {
                dataToReturn = _data;
                _data = null;
            }

            // The flag is read under the lock, because Reallocate may change it.
            dataFromPool = _dataFromPool;
        }

        ReturnBufferIfRented(dataToReturn, dataFromPool);
    }

    /// <summary>
    /// A null buffer means other references still hold the grid, so nothing is returned yet.
    /// </summary>
    private static void ReturnBufferIfRented(T[] bufferToReturn, bool dataFromPool)
    {
        if (bufferToReturn != null && dataFromPool)
        {
            try
            {
                _arrayPool.Return(bufferToReturn);
            }
            catch (System.Exception)
            {
                //generally there shouldn't be any problem, but array pool could in principle throw
                //an Exception in some cases, which we'd want to ensure isn't propagated to users' code.
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    #endregion

    public override string ToString()
        => $"[{Name}] {nameof(Grid<T>)}<{typeof(T).Name}> {Size} RefCnt={_referenceCount}";
}
