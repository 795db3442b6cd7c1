/*
 * Converts a non-byte grid to an ImageB. It scans once for the minimum and maximum values, then
 * maps that range linearly onto 0 to 255 in a second pass.
 */
namespace GalriNor.Types {
  using System;

  public static class GridExtensions {
    public static ImageB ToNormalizedImageB<T>(this IGridView<T> grid, out double minValue, out double maxValue) where T : struct {
      if (grid == null) {
        throw new ArgumentNullException(nameof(grid));
      }

      if (typeof(T) == typeof(byte)) {
        throw new InvalidOperationException("Data already have byte format.");
      }

      minValue = double.MaxValue;
      maxValue = double.MinValue;

      // For an empty grid, minValue and maxValue come back as double.MaxValue and double.MinValue.
      if (grid.Length == 0) {
        return new ImageB(0, 0, false);
      }

      var data = grid.GetData();

      for (int row = 0; row < grid.Height; row++) {
        int srcOffset = grid.GetOffset(0, row);

        for (int col = 0; col < grid.Width; col++) {
          double value = Convert.ToDouble(data[srcOffset + col]);

          if (value < minValue) {
            minValue = value;
          }

          if (value > maxValue) {
            maxValue = value;
          }
        }
      }

      double range = maxValue - minValue;

      // A constant grid has no range to scale, so it returns an image created with its clear flag
      // set.
      if (range <= double.Epsilon) {
        return new ImageB(grid.Width, grid.Height, true);
      }

      // With min 10 and max 20, coeff is 25.5: 15 maps to 127.5, which the cast truncates to 127,
      // and 20 maps to 255.
      double coeff = 255.0 / range;

      using var result = new ImageB(grid.Width, grid.Height, false);

      var resultData = result.GetData();

      for (int row = 0; row < grid.Height; row++) {
        int srcOffset = grid.GetOffset(0, row);
        int destOffset = result.GetOffset(0, row);

        for (int col = 0; col < grid.Width; col++) {
          var value = Convert.ToDouble(data[srcOffset + col]);
          resultData[destOffset + col] = (byte) ((value - minValue) * coeff);
        }
      }

      // Retain adds a reference before the using declaration disposes result, so that disposal
      // offsets it and the caller receives a live image.
      return result.Retain();
    }
  }
}
