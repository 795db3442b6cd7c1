/*
 * For every segment, measures the distance from the segment's midpoint to a reference line. The
 * midpoint comes from the interpolating curve at parameter i + 0.5 when a curve is given, and
 * otherwise from the average of the two adjacent tracked points. Without a line, all values are
 * cleared to null.
 */
using System;
using System.Collections.Generic;

using GalriNor.Common.CurveFitting;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

using JetBrains.Annotations;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Probes.Services
{
   internal class SegmentDeflectionData : RangedValueDataBase
   {
      public SegmentDeflectionData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, int segmentCount )
         : base( unifiedMinMaxValueProvider, Methods.Values.ColoredSegmentValueType.Deflection, segmentCount )
      {
      }

      public void Compute( [NotNull] IReadOnlyList<Point3D?> trackedPoints,
                           Line3D? line,
                           [CanBeNull] [ItemNotNull] InterpolatingCurve3D curve )
      {
         if ( line is null )
         {
            Array.Clear( ValuesInternal, 0, ValuesInternal.Length );
            RecomputeRanges();
            return;
         }

         for ( int i = 0; i < ValuesInternal.Length; i++ )
         {
            // Without a curve, trackedPoints needs at least segment count + 1 entries. The
            // nullable arithmetic yields null when either neighbouring point is missing.
            var point = curve is null
                           ? ( trackedPoints[ i ] + trackedPoints[ i + 1 ] ) * 0.5
                           : curve.Eval( i + 0.5 );
            // A null midpoint gives a null deflection for that segment.
            ValuesInternal[ i ] = point is null ? null : line.Value.GetDistanceToPoint( point.Value );
         }

         RecomputeRanges();
      }
   }
}
