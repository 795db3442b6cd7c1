/*
 * Maps an element type to its concrete grid class: ImageB for byte, MatrixF for float and MatrixD
 * for double. It builds grids either empty or filled from an array.
 */
namespace GalriNor.Types {
  using System;

  public static class GridFactory {
    /// <summary>
    /// Any other T throws NotSupportedException. The as cast turns a class that is not a
    /// Grid&lt;T&gt; into an InvalidOperationException.
    /// </summary>
    public static Grid<T> CreateByType<T>(int width, int height, bool clearArray = false) where T : struct {
      if (typeof(T) == typeof(byte)) {
        return new ImageB(width, height, clearArray) as Grid<T> ?? throw new InvalidOperationException("ImageB does not implement Grid<T>.");
      }

      if (typeof(T) == typeof(float)) {
        return new MatrixF(width, height, clearArray) as Grid<T> ?? throw new InvalidOperationException("MatrixF does not implement Grid<T>.");
      }

      if (typeof(T) == typeof(double)) {
        return new MatrixD(width, height, clearArray) as Grid<T> ?? throw new InvalidOperationException("MatrixD does not implement Grid<T>.");
      }

      throw new NotSupportedException("Specified type " + typeof(T).Name + " is not supported for grid.");
    }

    /// <summary>
    /// sourceArray needs at least Area items, which UpdateFromArray checks; extra items are
    /// ignored.
    /// </summary>
    public static Grid<T> FromArray<T>(T[] sourceArray, int width, int height) where T : struct {
      if (sourceArray == null) {
        throw new ArgumentNullException(nameof(sourceArray));
      }

      var result = CreateByType<T>(width, height);

      result.UpdateFromArray(sourceArray);

      return result;
    }
  }
}
