/*
 * Computes, for each edge of a net probe, how the tracked edge length compares with its reference
 * edge. The absolute length change goes to DeltaLengths, and the strain percent from
 * TrackedLineProbe.ComputeStrainPercent becomes the ranged value. Reference edges are built once
 * in the constructor. Compute takes tracked points indexed by node and refreshes the min/max
 * ranges afterwards.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class NetProbeStrainData : RangedValueDataBase
   {
      [NotNull] private readonly IReadOnlyList<(int nodeIdxA, int nodeIdxB)> _edgeNodeIndices;
      /// <summary>
      /// Built once per instance and indexed in step with _edgeNodeIndices.
      /// </summary>
      [NotNull] private readonly Line3D?[]                                   _referenceEdges;
      [NotNull] private readonly double?[]                                   _deltaLengths;

      public NetProbeStrainData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
                                 [NotNull] ComputedNetProbe           computedNetProbe )
         : base( unifiedMinMaxValueProvider, ColoredSegmentValueType.Strain, computedNetProbe.EdgeNodeIndices.Count )
      {
         _edgeNodeIndices = computedNetProbe.EdgeNodeIndices;
         _referenceEdges  = computedNetProbe.CreateReferenceEdges();
         _deltaLengths    = new double?[ computedNetProbe.EdgeNodeIndices.Count ];
      }

      public IReadOnlyList<double?> DeltaLengths => _deltaLengths;

      public void Compute( [NotNull] IReadOnlyList<Point3D?> trackedPoints )
      {
         for ( int i = 0; i < _edgeNodeIndices.Count; i++ )
         {
            Line3D? referenceEdge = _referenceEdges[ i ];
            Line3D? trackedEdge   = null;
            (int idxA, int idxB) = _edgeNodeIndices[ i ];
            Point3D? a = trackedPoints[ idxA ];
            Point3D? b = trackedPoints[ idxB ];
            // A tracked edge exists only when both end nodes were tracked; otherwise it stays null
            // and both outputs below become null.
            if ( a.HasValue && b.HasValue )
               trackedEdge = new Line3D( a.Value, b.Value );

            // Example: a reference length of 10.0 and a tracked length of 10.2 give 0.2, in the
            // same units as the points.
            _deltaLengths[ i ] = referenceEdge is null || trackedEdge is null
                                    ? null
                                    : trackedEdge.Value.Length - referenceEdge.Value.Length;
            // Null handling for a missing reference or tracked edge is left to
            // ComputeStrainPercent.
            ValuesInternal[ i ] = TrackedLineProbe.ComputeStrainPercent( referenceEdge, trackedEdge );
         }
         RecomputeRanges();
      }

      /// <inheritdoc />
      public override void CloneFields( RangedValueDataBase clone )
      {
         // The clone must be a NetProbeStrainData, otherwise the cast throws.
         System.Array.Copy( _deltaLengths, ( (NetProbeStrainData) clone )._deltaLengths, _deltaLengths.Length );
         base.CloneFields( clone );
      }
   }
}
