/*
 * For every curve segment, computes the signed curvature of an interpolating 3D curve projected
 * onto the plane of two coordinate axes. The factory methods select XY, XZ or YZ. Each segment is
 * evaluated at the curve parameter halfway between its two nodes. ComputeSegmentValue is virtual,
 * so a subclass can turn the curvature into another quantity while reusing the loop, the null
 * handling and the range refresh.
 */
using System;

using Privenex.Domain.Methods.Values;

using GalriNor.Common.CurveFitting;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class SegmentCurvatureData : RangedValueDataBase
   {
      /// <summary>
      /// These are indices into a Vector3D: 0, 1 or 2 for the x, y or z component, as the factories
      /// pass them.
      /// </summary>
      private readonly int _vectorComponent1;
      private readonly int _vectorComponent2;

      protected SegmentCurvatureData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, ColoredSegmentValueType valueType, int segmentCount, int vectorComponent1, int vectorComponent2 )
         : base( unifiedMinMaxValueProvider, valueType, segmentCount )
      {
         _vectorComponent1 = vectorComponent1;
         _vectorComponent2 = vectorComponent2;
      }

      public void Compute( [CanBeNull] [ItemNotNull] InterpolatingCurve3D curve )
      {
         if ( curve is null )
         {
            // Clearing a double? array sets every entry to null, not to zero.
            Array.Clear( ValuesInternal, 0, ValuesInternal.Length );
            RecomputeRanges();
            return;
         }

         for ( int i = 0; i < ValuesInternal.Length; i++ )
         {
            ValuesInternal[ i ] = ComputeSegmentValue( curve, i );
         }
         RecomputeRanges();
      }

      protected virtual double? ComputeSegmentValue( InterpolatingCurve3D curve, int index )
      {
         // The parameter index + 0.5 lies halfway between parameters i and i+1.
         Vector3D der = curve.Differentiate( index + 0.5 );
         Vector3D der2 = curve.Differentiate2( index + 0.5 );
         double x1 = der[ _vectorComponent1 ];
         double x2 = der[ _vectorComponent2 ];
         double rx1 = der2[ _vectorComponent1 ];
         double rx2 = der2[ _vectorComponent2 ];
         // This is the planar curvature formula (x'y'' − y'x'') / (x'² + y'²)^1.5, and its sign
         // shows the turning direction. Example: a circle of radius 2, with x = 2cos t and y =
         // 2sin t, gives 4 / 8 = 0.5.
         double curvatureNum = ( x1 * rx2 - x2 * rx1 );
         double curvatureDen = Math.Pow( x1 * x1 + x2 * x2, 1.5 );
         // If both first-derivative components are zero, this double division gives NaN rather
         // than null.
         return curvatureNum / curvatureDen;
      }

      [Pure, NotNull]
      internal static SegmentCurvatureData CreateXy( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount )
      {
         return new SegmentCurvatureData( unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureXy, segmentCount, 0, 1 );
      }

      [Pure, NotNull]
      internal static SegmentCurvatureData CreateXz( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount )
      {
         return new SegmentCurvatureData( unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureXz, segmentCount, 0, 2 );
      }

      [Pure, NotNull]
      internal static SegmentCurvatureData CreateYz( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount )
      {
         return new SegmentCurvatureData( unifiedMinMaxValueProvider, ColoredSegmentValueType.CurvatureYz, segmentCount, 1, 2 );
      }
   }
}
