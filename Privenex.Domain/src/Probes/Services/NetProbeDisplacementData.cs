/*
 * Computes, for each net-probe node, how far the tracked position has moved from the reference
 * position, and stores these distances as the ranged values. It then pairs the displacements of
 * each edge's two end nodes for edge-wise display. The constructor captures the probe's edge and
 * reference-point lists once. Compute is then called with tracked points indexed like the
 * reference points, and min/max ranges are refreshed after every call.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;

using GalriNor.Types.Geometry;

using JetBrains.Annotations;

namespace Privenex.Domain.Probes.Services
{
   internal class NetProbeDisplacementData : RangedValueDataBase
   {
      [NotNull] private readonly IReadOnlyList<(int nodeIdxA, int nodeIdxB)> _edgeNodeIndices;
      [NotNull] private readonly IReadOnlyList<Point3D?>                     _referencePoints;
      [NotNull] private readonly (double? a, double? b)[]                    _edgeDisplacements;

      public NetProbeDisplacementData( [NotNull] UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
                                       [NotNull] ComputedNetProbe           computedNetProbe )
         : base( unifiedMinMaxValueProvider, ColoredSegmentValueType.Displacement, computedNetProbe.ReferencePoints.Count )
      {
         _edgeNodeIndices   = computedNetProbe.EdgeNodeIndices;
         _referencePoints   = computedNetProbe.ReferencePoints;
         // Holds one slot per edge; the slots stay (null, null) until Compute fills them.
         _edgeDisplacements = new (double?, double?)[ computedNetProbe.EdgeNodeIndices.Count ];
      }

      public IReadOnlyList<(double? a, double? b)> EdgeDisplacements => _edgeDisplacements;

      /// <summary>
      /// trackedPoints must hold at least as many entries as there are reference points, using the
      /// same node indexing.
      /// </summary>
      public void Compute( [NotNull] IReadOnlyList<Point3D?> trackedPoints )
      {
         for ( int i = 0; i < _referencePoints.Count; i++ )
         {
            Point3D? referencePoint  = _referencePoints[ i ];
            Point3D? trackedPoint    = trackedPoints[ i ];
            // If either point is missing, the displacement is null rather than zero. Example: a
            // reference point at (0,0,0) tracked to (3,4,0) gives 5.
            ValuesInternal[ i ] = referencePoint is null || trackedPoint is null
                                     ? null
                                     : trackedPoint.Value.DistanceTo( referencePoint.Value );
         }

         // This loop reads the node values written by the loop above, so it must come second.
         for ( int i = 0; i < _edgeNodeIndices.Count; i++ )
         {
            (int idxA, int idxB) = _edgeNodeIndices[ i ];
            _edgeDisplacements[ i ] = (ValuesInternal[ idxA ], ValuesInternal[ idxB ] );
         }
         // Ranges are refreshed only after both node and edge values are final.
         RecomputeRanges();
      }

      /// <inheritdoc />
      public override void CloneFields( RangedValueDataBase clone )
      {
         // The clone must be a NetProbeDisplacementData, otherwise the cast throws; its edge array
         // has the same length because it comes from the same probe's edge count.
         System.Array.Copy( _edgeDisplacements, ( (NetProbeDisplacementData) clone )._edgeDisplacements, _edgeDisplacements.Length );
         base.CloneFields( clone );
      }
   }
}
