/*
 * Turns the per-segment curvature from the base class into a radius of curvature, its reciprocal,
 * which can be made absolute. The base loop, the midpoint evaluation and the null clearing are
 * reused unchanged; only ComputeSegmentValue is overridden. The factories pick the plane's axes
 * and the value type from isAbsolute.
 */
using System;

using Privenex.Domain.Methods.Values;

using GalriNor.Common.CurveFitting;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class SegmentRadiusData : SegmentCurvatureData
   {
      private readonly bool _isAbsolute;

      private SegmentRadiusData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, ColoredSegmentValueType valueType, int segmentCount, bool isAbsolute, int vectorComponent1, int vectorComponent2 )
         : base( unifiedMinMaxValueProvider, valueType, segmentCount, vectorComponent1, vectorComponent2 )
      {
         _isAbsolute = isAbsolute;
      }

      protected override double? ComputeSegmentValue( InterpolatingCurve3D curve, int index )
      {
         double? baseValue = base.ComputeSegmentValue( curve, index );
         if ( baseValue is null )
            return null;
         // Example: curvature 0.5 gives radius 2, and -0.25 gives -4, which becomes 4 when
         // absolute.
         double value = SafeDivide( 1, baseValue.Value );
         return _isAbsolute ? Math.Abs( value ) : value;
      }

      private static double SafeDivide( double numerator, double denominator )
      {
         // A near-zero curvature, meaning a straight segment, gives positive infinity here because
         // the numerator is always 1. A NaN curvature fails this test and passes through as NaN.
         if ( Math.Abs( denominator ) < float.Epsilon )
            return numerator >= 0 ? double.PositiveInfinity : double.NegativeInfinity;
         return numerator / denominator;
      }

      [Pure, NotNull]
      internal static SegmentRadiusData CreateXy( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount, bool isAbsolute )
      {
         return new SegmentRadiusData( unifiedMinMaxValueProvider, isAbsolute ? ColoredSegmentValueType.AbsoluteRadiusXy : ColoredSegmentValueType.RadiusXy, segmentCount, isAbsolute, 0, 1 );
      }

      [Pure, NotNull]
      internal static SegmentRadiusData CreateXz( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount, bool isAbsolute )
      {
         return new SegmentRadiusData( unifiedMinMaxValueProvider, isAbsolute ? ColoredSegmentValueType.AbsoluteRadiusXz : ColoredSegmentValueType.RadiusXz, segmentCount, isAbsolute, 0, 2 );
      }

      [Pure, NotNull]
      internal static SegmentRadiusData CreateYz( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount, bool isAbsolute )
      {
         return new SegmentRadiusData( unifiedMinMaxValueProvider, isAbsolute ? ColoredSegmentValueType.AbsoluteRadiusYz : ColoredSegmentValueType.RadiusYz, segmentCount, isAbsolute, 1, 2 );
      }
   }
}
