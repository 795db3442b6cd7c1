/*
 * Widens a Range2D narrower than MinRangeSize to exactly that size around its midpoint; wider or
 * equal ranges are returned as they are.
 */
using GalriNor.Types.Geometry;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class MapScaleModifier
   {
      private const        double DefaultMinRangeSize = 0.1;

      public double MinRangeSize { get; set; } = DefaultMinRangeSize;

      private double MinRangeHalfSize => MinRangeSize / 2;

      /// <summary>
      /// Adjusts the input range to have a size not less than <see cref="MinRangeSize"/>
      /// </summary>
      [Pure]
      public Range2D Adjust( Range2D range )
      {
         if ( !range.IsValid )
            throw new System.ArgumentException( "Range must be valid.", nameof(range) );
         // Example: a range from 2.00 to 2.04 has span 0.04, which is below 0.1, so it becomes
         // 1.95 to 2.05.
         return range.Span < MinRangeSize ? new Range2D( range.Mid - MinRangeHalfSize, range.Mid + MinRangeHalfSize ) : range;
      }

      [Pure, NotNull]
      public static Range2D GetDefaultZeroBasedMinimalRange()
      {
         // This spans -0.1 to 0.1, which is twice DefaultMinRangeSize.
         return new Range2D( -DefaultMinRangeSize, DefaultMinRangeSize );
      }
   }
}
