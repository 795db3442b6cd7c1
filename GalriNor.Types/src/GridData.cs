/*
 * Provides a plain, non-pooled counterpart of Grid<T>: a row-major array of exactly Area items,
 * allocated once and never reference-counted or released, with the same indexing and bulk-copy
 * methods. The byte, float and double subclasses add ToSharedGrid, which builds the matching Grid
 * type from this object's Size and array. CopyToGrid and UpdateFromGrid move data to and from a
 * Grid<T> of the same size.
 */
namespace GalriNor.Types {
  using System;
  using JetBrains.Annotations;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;

  [DataContract(Name = "ImageDataB", Namespace = "")]
  public class ImageDataB : GridData<byte> {
    public ImageDataB(Size2I size) : base(size) {
    }

    /// <summary>
    /// Passes this object's own array to the ImageB constructor, with no copy made here, and
    /// appends SharedCopy to the name; the float and double versions below do the same.
    /// </summary>
    [Pure]
    public ImageB ToSharedGrid() {
      return new ImageB(this.Size, this.GetData()) {Name = this.Name + "SharedCopy"};
    }
  }

  [DataContract(Name = "MatrixDataF", Namespace = "")]
  public class MatrixDataF : GridData<float> {
    public MatrixDataF(Size2I size) : base(size) {
    }

    [Pure]
    public MatrixF ToSharedGrid() {
      return new MatrixF(this.Size, this.GetData()) {Name = this.Name + "SharedCopy"};
    }
  }

  [DataContract(Name = "MatrixDataD", Namespace = "")]
  public class MatrixDataD : GridData<double> {
    public MatrixDataD(Size2I size) : base(size) {
    }

    [Pure]
    public MatrixD ToSharedGrid() {
      return new MatrixD(this.Size, this.GetData()) {Name = this.Name + "SharedCopy"};
    }
  }

  [DataContract(Name = "GridData", Namespace = "")]
  [KnownType(typeof(ImageDataB))]
  [KnownType(typeof(MatrixDataF))]
  [KnownType(typeof(MatrixDataD))]
  public abstract class GridData<T> : IGridDataView<T> where T : struct {
    public int Width => this.Size.Width;

    public int Height => this.Size.Height;

    [DataMember(Name = "Size", IsRequired = true)]
    public Size2I Size { get; private set; }

    [Obsolete("Use Area instead.")]
    public int Length => this.Size.Length;

    public int Area => this.Size.Area;

    [DataMember(Name = "Name", IsRequired = false, EmitDefaultValue = false)]
    public string Name { get; set; }

    /// <summary>
    /// Readonly and sized to exactly Area in the constructor. There is no disposed state, so
    /// GetData never throws, unlike in Grid&lt;T&gt;.
    /// </summary>
    [DataMember(Name = "Data", IsRequired = true)]
    private readonly T[] _data;

    protected GridData(Size2I size) {
      this.Size = size;
      this._data = new T[size.Area];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public T[] GetData() => this._data;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public int GetOffset(int x, int y) => y * this.Width + x;

    /// <summary>
    /// Offsets follow GetOffset: with Width 4, (1, 2) is 9. Neither coordinate is checked against
    /// the grid bounds.
    /// </summary>
    public T this[int x, int y] {
      get => this._data[this.GetOffset(x, y)];
      set => this._data[this.GetOffset(x, y)] = value;
    }

    /// <summary>
    /// Array.Clear handles the default value; any other value is written item by item over the
    /// first Area items.
    /// </summary>
    public void SetAll(T value = default(T)) {
      if (value.Equals(default(T))) {
        Array.Clear(this.GetData(), 0, this.Area);
      } else {
        var data = this.GetData();

        for (int i = 0; i < this.Area; i++) {
          data[i] = value;
        }
      }
    }

    /// <summary>
    /// Grid.GetData throws ObjectDisposedException if the destination's last reference has already
    /// been released.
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

    [Pure]
    public T[] ToArray() {
      var result = new T[this.Area];
      this.CopyToArray(result);
      return result;
    }

    /// <summary>
    /// A short array raises InvalidOperationException here, where Grid&lt;T&gt; raises
    /// ArgumentOutOfRangeException for the same case.
    /// </summary>
    public void CopyToArray(T[] destArray) {
      if (destArray == null) {
        throw new ArgumentNullException(nameof(destArray));
      }

      if (destArray.Length < this.Area) {
        throw new InvalidOperationException($"Destination array must have at least {this.Area} items.");
      }

      Array.Copy(this.GetData(), destArray, this.Area);
    }

    public void UpdateFromArray(T[] sourceArray) {
      if (sourceArray == null) {
        throw new ArgumentNullException(nameof(sourceArray));
      }

      if (sourceArray.Length < this.Area) {
        throw new InvalidOperationException($"Source array must have at least {this.Area} items.");
      }

      Array.Copy(sourceArray, this.GetData(), this.Area);
    }

    public override string ToString() => $"[{this.Name}] GridData<{typeof(T).Name}> {this.Size}";
  }
}
