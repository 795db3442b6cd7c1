/*
 * Scales any non-byte grid linearly into a new byte image and reports the minimum and maximum
 * values it found.
 */
using System;
using GalriNor.Types.Geometry;

namespace GalriNor.Types.Grid;

public static class GridExtensions
{
    public static ImageB ToNormalizedImageB<T>(this IGridView<T> grid, out double minValue, out double maxValue)
        where T : struct
    {
        if (grid == null)
            throw new ArgumentNullException(nameof(grid));
        if (typeof(T) == typeof(byte))
            throw new InvalidOperationException("Data already have byte format.");

        minValue = double.MaxValue;
        maxValue = double.MinValue;
        if (grid.Length == 0)
            return new ImageB(0, 0);

        var array = grid.GetData();
        for (int y = 0; y < grid.Height; ++y)
        {
            int i = grid.GetOffset(0, y);
            for (int x = 0; x < grid.Width; ++x)
            {
                double value = Convert.ToDouble(array[i + x]);
                if (value < minValue)
                    minValue = value;
                if (value > maxValue)
                    maxValue = value;
            }
        }

        double range = maxValue - minValue;
        // A range no larger than float.Epsilon, as for a constant grid, gives a cleared all-zero
        // image.
        if (range <= float.Epsilon)
            return new ImageB(grid.Width, grid.Height, true);

        // Example: min 10 and max 20 give scale 25.5, so a value of 15 maps to 127.5, truncated to
        // 127, and 20 maps to 255.
        double scale = byte.MaxValue/range;
        using var newImage = new ImageB(grid.Width, grid.Height);
        var newArray = newImage.GetData();
        for (int y = 0; y < grid.Height; ++y)
        {
            int i = grid.GetOffset(0, y);
            int j = newImage.GetOffset(0, y);
            for (int x = 0; x < grid.Width; ++x)
            {
                double value = Convert.ToDouble(array[i + x]);
                newArray[j + x] = (byte)((value - minValue)*scale);
            }
        }

        // The using declaration disposes newImage on return and lowers its reference count; Retain
        // first raises the count to 2, so the caller receives the image with a count of 1.
        return newImage.Retain();
    }
}
