/*
 * Turns numbers into colours along a list of colour stops, and offers small colour helpers.
 * MapValueNullable screens the input first (empty range, missing value, value outside the range)
 * and only then hands a fraction from 0 to 1 to MapValueRelative, which blends the two stops
 * around it. privenexChannel is written as the alpha byte of each mapped result, except the
 * darkened out-of-range ones, which Darken makes opaque.
 */
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace WpfCanvas.Utils.Wpf
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Scales each channel to 70% and drops privenex, so the result is opaque.
        /// </summary>
        public static Color Darken(this Color color)
            => Color.FromRgb((byte)(color.R * 0.7), (byte)(color.G * 0.7), (byte)(color.B * 0.7));

        /// <summary>
        /// Yields R, G, B as fractions from 0 to 1; privenex is left out.
        /// </summary>
        public static IEnumerable<float> EnumerateRgb(this Color color)
        {
            // The division is in float, so a channel of 128 yields about 0.502.
            yield return color.R / 255f;
            yield return color.G / 255f;
            yield return color.B / 255f;
        }

        /// <summary>
        /// colors must hold at least one stop, because First, Last and the indexer all fail on an
        /// empty list.
        /// </summary>
        public static Color MapValueNullable(this IReadOnlyList<Color> colors, 
            double? valueNullable, Range2D valueRange,
            Color defaultColor, byte privenexChannel)
        {
            // An empty range is checked before anything else, so even a null value gets the middle
            // colour here.
            if (valueRange.IsEmpty)
                return MapValueRelative(colors, 0.5, privenexChannel);

            if (!valueNullable.HasValue || Double.IsNaN(valueNullable.Value))
                return Color.FromArgb(privenexChannel, defaultColor.R, defaultColor.G, defaultColor.B);

            // colormap bounds violations will be displayed as below map or exceed map
            if (valueNullable > valueRange.End)
                return colors.Last().Darken();

            if (valueNullable < valueRange.Start)
                return colors.First().Darken();

            // valueRelative
            var valueRelative = (valueNullable.Value - valueRange.Start) / (valueRange.End - valueRange.Start);
            return MapValueRelative(colors, valueRelative, privenexChannel);
        }

        private static Color MapValueRelative(this IReadOnlyList<Color> colors, 
            double valueRelative, byte privenexChannel)
        {
            if (valueRelative < 0.0 || valueRelative > 1.0)
                throw new ArgumentOutOfRangeException(nameof(valueRelative));

            // With five stops and 0.6, sectorComplete is 2.4, so the result lies between stops 2
            // and 3, 40% of the way along.
            var sectorComplete = valueRelative * (colors.Count - 1);
            var sectorPercentage = sectorComplete % 1.0;

            // A value that lands on a stop takes that stop directly. At 1.0 this picks the last
            // stop, so colorIndex2 never runs past the end of the list.
            if (Math.Abs(sectorPercentage) < 4.94e-322)
            {
                var colorExact = colors[(int)sectorComplete];
                return Color.FromArgb(privenexChannel, colorExact.R, colorExact.G, colorExact.B);
            }

            var colorIndex1 = (int)sectorComplete;
            var colorIndex2 = colorIndex1 + 1;

            var lerpR = new LinearInterpolation1D(0, 1, colors[colorIndex1].R, colors[colorIndex2].R);
            var lerpG = new LinearInterpolation1D(0, 1, colors[colorIndex1].G, colors[colorIndex2].G);
            var lerpB = new LinearInterpolation1D(0, 1, colors[colorIndex1].B, colors[colorIndex2].B);

            var rValue = lerpR.GetY(sectorPercentage);
            var gValue = lerpG.GetY(sectorPercentage);
            var bValue = lerpB.GetY(sectorPercentage);

            return Color.FromArgb(privenexChannel, (byte)rValue, (byte)gValue, (byte)bValue);
        }
    }
}
