/*
 * Maps numbers onto a colour palette. MapValueNullable turns a value and a range into a 0..1
 * position, handles the special cases of empty range, missing value and out-of-range values, and
 * then hands off to MapValueRelative. MapValueRelative spreads the palette evenly over 0..1 and
 * blends the two nearest entries channel by channel. Results are built with FromRgb, so they are
 * always opaque.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace HelixHelper.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Gets the color slightly darker.
        /// </summary>
        static Color Darken(this Color color)
        {
            // Each channel is scaled to 70% and truncated, e.g. R=200 becomes 140 and R=1 becomes
            // 0.
            return Color.FromRgb((byte)(color.R * 0.7), (byte)(color.G * 0.7), (byte)(color.B * 0.7));
        }

        public static Color MapValueNullable(this IReadOnlyList<Color> colors, double? valueNullable,
            Range2D valueRange, Color defaultColor)
        {
            // With no usable range the value cannot be placed, so the palette midpoint is used.
            if (valueRange.IsEmpty)
            {
                return colors.MapValueRelative(0.5);
            }
            if (!valueNullable.HasValue || double.IsNaN(valueNullable.Value))
            {
                // FromRgb drops the default colour's privenex and returns it opaque.
                return Color.FromRgb(defaultColor.R, defaultColor.G, defaultColor.B);
            }
            // Values past either end get the end colour darkened, which sets them apart from
            // in-range values that map to the same end colour.
            if (valueNullable > valueRange.End)
            {
                return colors.Last().Darken();
            }
            if (valueNullable < valueRange.Start)
            {
                return colors.First().Darken();
            }
            // E.g. range 10..20 and value 15 give 0.5.
            var valueRelative = ((valueNullable.Value - valueRange.Start) / (valueRange.End - valueRange.Start));
            return colors.MapValueRelative(valueRelative);
        }
        
        /// <summary>
        /// Maps relative valur 0..1 to the palette
        /// </summary>
        static Color MapValueRelative(this IReadOnlyList<Color> colors, double valueRelative)
        {
            // NaN passes this check, so callers must filter it out first, as MapValueNullable
            // does.
            if (valueRelative < 0 || valueRelative > 1) throw new ArgumentOutOfRangeException(nameof(valueRelative));

            // With 5 colours, 0.5 gives 2.0 and so exactly colour 2, while 0.3 gives 1.2 and so a
            // blend of colours 1 and 2 at 0.2.
            var valueCalculated = valueRelative * (colors.Count - 1);
            var valueDecimalPart = valueCalculated % 1;
            // An effectively zero fraction returns the entry directly. This also covers
            // valueRelative 1, where colorId1 would point past the last colour, and a one-colour
            // palette.
            if (Math.Abs(valueDecimalPart) < 4.94e-322)
            {
                var color0 = colors[(int)valueCalculated];
                return Color.FromRgb(color0.R, color0.G, color0.B);
            }
            var colorId0 = (int)valueCalculated;
            var colorId1 = colorId0 + 1;

            var interpolateR = new LinearInterpolation1D(0, 1, colors[colorId0].R, colors[colorId1].R);
            var interpolateG = new LinearInterpolation1D(0, 1, colors[colorId0].G, colors[colorId1].G);
            var interpolateB = new LinearInterpolation1D(0, 1, colors[colorId0].B, colors[colorId1].B);

            var resultR = interpolateR.GetY(valueDecimalPart);
            var resultG = interpolateG.GetY(valueDecimalPart);
            var resultB = interpolateB.GetY(valueDecimalPart);
            
            // The interpolated channels are truncated to bytes, not rounded.
            return Color.FromRgb((byte)resultR, (byte)resultG, (byte)resultB);
        }
    }
}
