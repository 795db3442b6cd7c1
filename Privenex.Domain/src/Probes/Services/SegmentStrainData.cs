/*
 * For every segment i, between tracked points i and i + 1, computes the strain percent against the
 * matching reference segment from the probe. Reference segments are built once in the constructor,
 * and ranges are refreshed after every Compute call.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference.Common;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class SegmentStrainData : RangedValueDataBase
   {
      [NotNull] private readonly Line3D?[] _referenceSegments;

      public SegmentStrainData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider, [NotNull] ISegmentedLineProbe segmentedLineProbe )
         : base( unifiedMinMaxValueProvider, ColoredSegmentValueType.Strain, segmentedLineProbe.SegmentCount )
      {
         // Built once and indexed by segment, in step with ValuesInternal.
         _referenceSegments = segmentedLineProbe.CreateReferenceSegments();
      }

      public void Compute( [NotNull] IReadOnlyList<Point3D?> trackedPoints )
      {
         for ( int i = 0; i < ValuesInternal.Length; i++ )
         {
            Line3D? referenceSegment = _referenceSegments[ i ];
            Line3D? trackedSegment   = null;
            // trackedPoints must hold at least SegmentCount + 1 entries, since each segment reads
            // the point after it.
            Point3D? a = trackedPoints[ i     ];
            Point3D? b = trackedPoints[ i + 1 ];
            // When either end point is missing the tracked segment stays null, and
            // ComputeStrainPercent receives that null.
            if ( a.HasValue && b.HasValue )
               trackedSegment = new Line3D( a.Value, b.Value );

            ValuesInternal[ i ] = TrackedLineProbe.ComputeStrainPercent( referenceSegment, trackedSegment );
         }

         RecomputeRanges();
      }
   }
}
