/*
 * Finds the colour at any offset of a gradient. A stop within 0.001 of the offset is returned as
 * is. Otherwise the method finds the closest stops on either side and blends linearly between
 * them, per channel in scRGB including alpha.
 */
using System;
using System.Windows.Media;

namespace HelixHelper.Extensions
{
    internal static class GradientStopCollectionExtensions
    {
        public static Color GetRelativeColor(this GradientStopCollection gsc, double offset)
        {
            GradientStop? exact = System.Linq.Enumerable.FirstOrDefault<GradientStop>(gsc, (GradientStop f) => Math.Abs(f.Offset - offset) < 0.001);
            if (exact is not null) return exact.Color;
            // The search starts from the first and last stops and narrows to the nearest stop
            // below and above the offset. It assumes the collection is not empty.
            GradientStop lower = System.Linq.Enumerable.First<GradientStop>(gsc);
            GradientStop higher = System.Linq.Enumerable.Last<GradientStop>(gsc);
            foreach (GradientStop stop in gsc)
            {
                if (stop.Offset < offset && stop.Offset > lower.Offset) lower = stop;
                if (stop.Offset > offset && stop.Offset < higher.Offset) higher = stop;
            }
            // Each channel is lower + (offset - lowerOffset) / (higherOffset - lowerOffset) *
            // (higher - lower), e.g. stops at 0 and 1 with ScR 0 and 1 give 0.25 at offset 0.25.
            return new Color
            {
                ScA = (float)((offset - lower.Offset) * (higher.Color.ScA - lower.Color.ScA) / (higher.Offset - lower.Offset) + lower.Color.ScA),
                ScR = (float)((offset - lower.Offset) * (higher.Color.ScR - lower.Color.ScR) / (higher.Offset - lower.Offset) + lower.Color.ScR),
                ScG = (float)((offset - lower.Offset) * (higher.Color.ScG - lower.Color.ScG) / (higher.Offset - lower.Offset) + lower.Color.ScG),
                ScB = (float)((offset - lower.Offset) * (higher.Color.ScB - lower.Color.ScB) / (higher.Offset - lower.Offset) + lower.Color.ScB)
            };
        }
    }
}
