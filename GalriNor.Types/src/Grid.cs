/*
 * Holds a two-dimensional grid of structs in a row-major array taken from a static per-type
 * ArrayPool, and shares it between owners through a reference count. Each constructor starts the
 * count at 1, Retain adds one and Dispose removes one. When the count reaches zero, a rented array
 * goes back to the pool and the data is nulled, after which GetData and Retain throw
 * ObjectDisposedException. Element operations touch only the first Area items, because a rented
 * array can be longer than requested. Reallocate swaps in a new array and returns the old one.
 */
namespace GalriNor.Types {
  using System;
  using System.Buffers;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;
  using JetBrains.Annotations;

  [DataContract(Name = "GenericGrid", Namespace = "")]
  [KnownType(typeof(ImageB))]
  [KnownType(typeof(MatrixF))]
  [KnownType(typeof(MatrixD))]
  public abstract class Grid<T> : IGridView<T>, IGridDataView<T>, IReferenceCountable<Grid<T>>, IDisposable where T : struct {
    /// <summary>
    /// Marshalled size of one T, used to check strides when copying to or from unmanaged memory.
    /// </summary>
    private static readonly int ItemByteSize;
    private const int MinArrayByteSizeForPool = 0;
    /// <summary>
    /// With the byte threshold at zero this is zero, so every allocation with a non-negative count
    /// is rented from the pool.
    /// </summary>
    private static readonly int MinItemsForArrayPool;

    public const int DefaultMaxGridLength = 8 * 1024 * 1024;

    public const int DefaultMaxGridsPerBucket = 15;

    private static ArrayPool<T> _arrayPool;

    /// <summary>
    /// Runs once per T, so the pool exists before any instance is constructed.
    /// </summary>
    static Grid() {
      ItemByteSize = MarshalExtender.GetMarshalItemByteSize<T>();
      MinItemsForArrayPool = MinArrayByteSizeForPool / ItemByteSize;
      InitializePool();
    }

    /// <summary>
    /// Replaces the shared pool for T. Arrays rented from an earlier pool are handed to whichever
    /// pool is current when their grids are released.
    /// </summary>
    public static void InitializePool(int maxGridLength = DefaultMaxGridLength, int maxGridsPerBucket = DefaultMaxGridsPerBucket) {
      _arrayPool = ArrayPool<T>.Create(maxGridLength, maxGridsPerBucket);
    }

    /// <summary>
    /// Guards _referenceCount and the swap of _data, Size and _dataFromPool.
    /// </summary>
    private object _thisLock;

    private int _referenceCount;

    /// <summary>
    /// _data becomes null only when Dispose brings the count to zero, so this marks the final
    /// release.
    /// </summary>
    public bool IsDisposed => this._data == null;

    public int Width => this.Size.Width;

    public int Height => this.Size.Height;

    [DataMember(Name = "Size", IsRequired = true)]
    public Size2I Size { get; private set; }

    [Obsolete("Use Area instead.")]
    public int Length => this.Size.Length;

    public int Area => this.Size.Area;

    [DataMember(Name = "Name", IsRequired = false, EmitDefaultValue = false)]
    public string Name { get; set; }

    [DataMember(Name = "Data", IsRequired = true)]
    private T[] _data;

    /// <summary>
    /// True when _data must go back to the pool on release; false for caller-supplied and
    /// deserialized arrays.
    /// </summary>
    private bool _dataFromPool;

    /// <summary>
    /// A rented array can hold values left by earlier users, so pass clearBuffer to zero the first
    /// Area items.
    /// </summary>
    protected Grid(Size2I size, bool clearBuffer) {
      this._thisLock = new object();
      this._referenceCount = 1;

      this.Size = size;
      this._data = GetDataFromPoolIfEligible(size.Area, out this._dataFromPool);

      if (clearBuffer) {
        SetAll();
      }
    }

    /// <summary>
    /// Wraps the caller's array as it is. The array may be longer than Area and is never handed to
    /// the pool.
    /// </summary>
    protected Grid(Size2I size, T[] buffer) {
      this._data = buffer ?? throw new ArgumentNullException(nameof(buffer));
      this.Size = size;

      if (buffer.Length < this.Area) {
        throw new ArgumentOutOfRangeException(nameof(buffer), $"Buffer must have at least {Area} items.");
      }

      this._thisLock = new object();
      this._referenceCount = 1;
      this._dataFromPool = false; // Internal arrays cannot be returned.
    }

    /// <summary>
    /// Rent can return an array longer than itemCount, which is why callers rely on Area rather
    /// than the array length.
    /// </summary>
    private static T[] GetDataFromPoolIfEligible(int itemCount, out bool dataFromPool) {
      if (itemCount >= MinItemsForArrayPool) {
        dataFromPool = true;
        return _arrayPool.Rent(itemCount);
      }

      dataFromPool = false;
      return new T[itemCount];
    }

    /// <summary>
    /// The data contract serializer does not run constructors, so the lock and count are set here
    /// before members are filled, and the incoming array is marked as not rented.
    /// </summary>
    [OnDeserializing]
    [UsedImplicitly]
    private void OnDeserializing(StreamingContext sc) {
      this._thisLock = new object();
      this._referenceCount = 1;
      this._dataFromPool = false; // Internal arrays cannot be returned.
    }

    /// <summary>
    /// If the size is unchanged, the existing array and its contents are kept, and only clearBuffer
    /// decides whether they are zeroed.
    /// </summary>
    public void Reallocate(Size2I size, bool clearBuffer = false) {
      if (this.IsDisposed) {
        throw new ObjectDisposedException(ToString());
      }

      bool hasSizeChanged;

      lock (this._thisLock) {
        hasSizeChanged = (size != this.Size);
      }

      if (hasSizeChanged) {
        // The new array is rented before the lock is taken, so the pool call runs without holding
        // it.
        var dataFromPool = GetDataFromPoolIfEligible(size.Area, out bool newDataFromPool);

        T[] oldData;
        bool oldDataFromPool;

        lock (this._thisLock) {
          oldData = this._data;
          oldDataFromPool = this._dataFromPool;

          this._data = null; // Reset data to keep consistency.

          this.Size = size;
          this._dataFromPool = newDataFromPool;
          this._data = dataFromPool;
        }

        // The old array is returned only after the lock is released, and only if it was rented.
        ReturnBufferIfRented(oldData, oldDataFromPool);
      }

      if (clearBuffer) {
        SetAll();
      }
    }

    /// <summary>
    /// Throws once the last reference has been released, because _data is then null.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public T[] GetData() {
      if (this.IsDisposed) {
        throw new ObjectDisposedException(ToString());
      }

      return this._data;
    }

    /// <summary>
    /// Row-major: with Width 640, (3, 2) maps to 2 * 640 + 3 = 1283. Coordinates are not checked
    /// against Width or Height, so an x past the row end lands in the next row.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public int GetOffset(int x, int y) => y * this.Width + x;

    /// <summary>
    /// Reads and writes _data directly, without the disposed check that GetData performs.
    /// </summary>
    public T this[int x, int y] {
      get => this._data[this.GetOffset(x, y)];
      set => this._data[this.GetOffset(x, y)] = value;
    }

    /// <summary>
    /// The default value is cleared with Array.Clear; any other value is written one item at a
    /// time. Only the first Area items change.
    /// </summary>
    public void SetAll(T value = default(T)) {
      if (value.Equals(default(T))) {
        Array.Clear(GetData(), 0, this.Area);
      } else {
        var data = GetData();

        for (int i = 0; i < this.Area; i++) {
          data[i] = value;
        }
      }
    }

    /// <summary>
    /// Sizes must match exactly, and Area items are copied whatever the underlying array lengths
    /// are.
    /// </summary>
    public void CopyToGrid(Grid<T> destinationGrid) {
      if (destinationGrid == null) {
        throw new ArgumentNullException(nameof(destinationGrid));
      }

      if (destinationGrid.Size != this.Size) {
        throw new ArgumentException($"{nameof(destinationGrid)} must have the same dimensions.", nameof(destinationGrid));
      }

      Array.Copy(this.GetData(), destinationGrid.GetData(), this.Area);
    }

    public void UpdateFromGrid(Grid<T> sourceGrid) {
      if (sourceGrid == null) {
        throw new ArgumentNullException(nameof(sourceGrid));
      }

      if (sourceGrid.Size != this.Size) {
        throw new ArgumentException($"{nameof(sourceGrid)} must have the same dimensions.", nameof(sourceGrid));
      }

      Array.Copy(sourceGrid.GetData(), this.GetData(), this.Area);
    }


    public GridSegmentAlias<T> GetRowAlias(int yRow) => GridSegmentAlias<T>.CreateRow(this, yRow);

    /// <summary>
    /// row must hold at least Width items. A null row allocates a new array of exactly Width.
    /// </summary>
    public T[] GetRowCopy(int yRow, T[] row = null) {
      if (row == null) {
        row = new T[this.Width];
      }

      Array.Copy(this.GetData(), this.GetOffset(0, yRow), row, 0, this.Width);

      return row;
    }

    public GridSegmentAlias<T> GetColumnAlias(int xColumn) => GridSegmentAlias<T>.CreateColumn(this, xColumn);

    /// <summary>
    /// Walks down the column from GetOffset(xColumn, 0), stepping Width items per row. A null
    /// column allocates exactly Height items.
    /// </summary>
    public T[] GetColumnCopy(int xColumn, T[] column = null) {
      if (column == null) {
        column = new T[this.Height];
      }

      var data = this.GetData();

      int width = this.Width;
      int height = this.Height;

      for (int row = 0, index = this.GetOffset(xColumn, 0); row < height; row++, index += width) {
        column[row] = data[index];
      }

      return column;
    }

    [Pure]
    public abstract double SumRow(int yRow, int xColumn0, int count);

    [Pure]
    public abstract double SumColumn(int xColumn, int yRow0, int count);

    public SubGridAlias<T> GetSubGridAlias(Rectangle2I roi) => new SubGridAlias<T>(this, roi);

    /// <summary>
    /// GridFactory picks the concrete class for T, so this throws NotSupportedException for element
    /// types other than byte, float and double.
    /// </summary>
    [Pure]
    public Grid<T> ToDeepCopy() {
      var result = GridFactory.CreateByType<T>(this.Width, this.Height);
      result.Name = this.Name + "Copy";
      result.UpdateFromGrid(this);
      return result;
    }

    [Pure]
    public T[] ToArray() {
      var result = new T[this.Area];
      this.CopyToArray(result);
      return result;
    }

    /// <summary>
    /// destArray may be longer than Area; items past Area are left untouched.
    /// </summary>
    public void CopyToArray(T[] destArray) {
      if (destArray == null) {
        throw new ArgumentNullException(nameof(destArray));
      }

      if (destArray.Length < this.Area) {
        throw new ArgumentOutOfRangeException(nameof(destArray), $"Destination array must have at least {this.Area} items.");
      }

      Array.Copy(this.GetData(), destArray, this.Area);
    }

    public void UpdateFromArray(T[] sourceArray) {
      if (sourceArray == null) {
        throw new ArgumentNullException(nameof(sourceArray));
      }

      if (sourceArray.Length < this.Area) {
        throw new ArgumentOutOfRangeException(nameof(sourceArray), $"Source array must have at least {this.Area} items.");
      }

      Array.Copy(sourceArray, this.GetData(), this.Area);
    }

    /// <summary>
    /// destByteStride is the byte distance between row starts at the destination. When it equals
    /// Width * ItemByteSize, the grid is copied in one block. Otherwise it is copied row by row:
    /// for example, Width 100 with a 4-byte item and stride 512 writes 100 items each to destPtr,
    /// destPtr + 512 and so on.
    /// </summary>
    public void CopyToIntPtr(IntPtr destPtr, int destByteStride) {
      if (destByteStride < this.Width * Grid<T>.ItemByteSize) {
        throw new ArgumentOutOfRangeException(nameof(destByteStride), "Stride is too short.");
      }

      var data = this.GetData();

      if (this.Width * Grid<T>.ItemByteSize == destByteStride) {
        MarshalExtender.CopyToIntPtr(data, 0, destPtr, this.Area);
      } else {
        for (int row = 0, srcIndex = 0, destOffset = 0; row < this.Height; row++, srcIndex += this.Width, destOffset += destByteStride) {
          MarshalExtender.CopyToIntPtr(data, srcIndex, destPtr + destOffset, this.Width);
        }
      }
    }

    /// <summary>
    /// Mirrors CopyToIntPtr: srcByteStride must cover a full row, and a padded source is read row
    /// by row into consecutive Width-item runs of the grid.
    /// </summary>
    public void UpdateFromIntPtr(IntPtr srcPtr, int srcByteStride) {
      if (srcByteStride < this.Width * Grid<T>.ItemByteSize) {
        throw new ArgumentOutOfRangeException(nameof(srcByteStride), "Stride is too short.");
      }

      var data = this.GetData();

      if (this.Width * Grid<T>.ItemByteSize == srcByteStride) {
        MarshalExtender.UpdateFromIntPtr(srcPtr, data, 0, this.Area);
      } else {
        for (int row = 0, destIndex = 0, srcOffset = 0; row < this.Height; row++, destIndex += this.Width, srcOffset += srcByteStride) {
          MarshalExtender.UpdateFromIntPtr(srcPtr + srcOffset, data, destIndex, this.Width);
        }
      }
    }

    public IEnumerable<GridKey<T>> AsEnumerable() => new GridEnumerable<T>(this);

    /// <summary>
    /// The disposed check runs under the lock, so a grid whose last reference was released cannot
    /// be revived.
    /// </summary>
    public Grid<T> Retain() {
      lock (this._thisLock) {
        if (this.IsDisposed) {
          throw new ObjectDisposedException(ToString());
        }

        this._referenceCount++;
      }

      return this;
    }

    /// <summary>
    /// Each call removes one reference. At zero, the data is detached under the lock and returned
    /// after the lock is released. Later calls stop at the IsDisposed check, so extra Dispose calls
    /// change nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (!disposing) {
        return;
      }

      T[] dataToReturn = null;
      bool dataFromPool;

      lock (this._thisLock) {
        if (this.IsDisposed) {
          return;
        }

        this._referenceCount--;

        if (this._referenceCount == 0) {
          dataToReturn = this._data;
          this._data = null;
        }

        dataFromPool = this._dataFromPool;
      }

      ReturnBufferIfRented(dataToReturn, dataFromPool);
    }

    /// <summary>
    /// Any exception from Return is caught and discarded, so releasing a grid does not throw from
    /// this step.
    /// </summary>
    private static void ReturnBufferIfRented(T[] bufferToReturn, bool dataFromPool) {
      if ((bufferToReturn != null) && dataFromPool) {
        try {
          _arrayPool.Return(bufferToReturn);
        } catch (Exception) {
        }
      }
    }

    public void Dispose() {
      this.Dispose(true);
    }

    public override string ToString() => $"[{this.Name}] Grid<{typeof(T).Name}> {this.Size} RefCnt={this._referenceCount}";
  }
}
