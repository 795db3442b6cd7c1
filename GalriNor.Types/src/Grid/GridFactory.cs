/*
 * Maps a struct element type to its concrete grid class (byte to ImageB, ushort to ImageU16, float
 * to MatrixF, double to MatrixD) and builds filled grids from arrays.
 */
using System;

namespace GalriNor.Types.Grid;

public static class GridFactory
{
    public static Grid<T> CreateByType<T>(int width, int height, bool clearArray = false) where T : struct
    {
        if (typeof(T) == typeof(byte))
            return (new ImageB(width, height, clearArray) as Grid<T>)
                   ?? throw new InvalidOperationException($"{nameof(ImageB)} does not implement Grid<T>.");
        if (typeof(T) == typeof(ushort))
            return (new ImageU16(width, height, clearArray) as Grid<T>)
                   ?? throw new InvalidOperationException($"{nameof(ImageU16)} does not implement Grid<T>.");
        if (typeof(T) == typeof(float))
            return (new MatrixF(width, height, clearArray) as Grid<T>)
                   ?? throw new InvalidOperationException($"{nameof(MatrixF)} does not implement Grid<T>.");
        if (typeof(T) == typeof(double))
            return (new MatrixD(width, height, clearArray) as Grid<T>)
                   ?? throw new InvalidOperationException($"{nameof(MatrixD)} does not implement Grid<T>.");
        // Any other element type, such as int, ends here.
        throw new NotSupportedException($"Specified type {typeof(T).Name} is not supported for grid.");
    }

    public static Grid<T> FromArray<T>(T[] sourceArray, int width, int height) where T : struct
    {
        if (sourceArray == null)
            throw new ArgumentNullException(nameof(sourceArray));

        // The grid is created uncleared because UpdateFromArray overwrites all width*height items;
        // a source array shorter than that makes UpdateFromArray throw.
        var grid = CreateByType<T>(width, height);
        grid.UpdateFromArray(sourceArray);
        return grid;
    }
}
