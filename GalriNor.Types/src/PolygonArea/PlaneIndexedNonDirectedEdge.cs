/*
 * Undirected pair of vertex indexes, optionally carrying the index of a third point. It has
 * helpers that fetch the end values from an indexed list and that test the edge's orientation
 * against that third point. Equality ignores order, so [1 2] equals [2 1].
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea {
    public readonly struct PlaneIndexedNonDirectedEdge
        : IEquatable<PlaneIndexedNonDirectedEdge> {
        public int I0 { get; }
        public int I1 { get; }

        /// Index of the vertex in #PlaneIndexedTriangle in that
        /// #PlaneIndexedNonDirectedEdge is contained
        public int TriangleVertexIndex { get; }

        public PlaneIndexedNonDirectedEdge(int i0, int i1,
                                           int triangleVertexIndex = -1) {
            I0 = i0;
            I1 = i1;
            TriangleVertexIndex = triangleVertexIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public void GetPoints<T>(IReadOnlyList<T> points,
                                 out T e0, out T e1) where T : struct {
            e0 = points[I0];
            e1 = points[I1];
        }

        /// <summary>
        /// Returns false as soon as either end is null, leaving e0 and e1 as the caller passed
        /// them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public bool GetValidPoints<T>(IReadOnlyList<T?> points,
                                      ref T e0, ref T e1) where T : struct {
            var a = points[I0];
            if (a == null)
                return false;
            var b = points[I1];
            if (b == null)
                return false;
            e0 = a.Value;
            e1 = b.Value;
            return true;
        }

        [Pure]
        public bool IsEdgeCcw(IReadOnlyList<Point2D> points) {
            // The constructor default of -1 means no third point, and the test then throws.
            if (TriangleVertexIndex < 0)
                throw new InvalidOperationException(
                    $"For this operation the source triangle vertex must be known, " +
                    $"but is {TriangleVertexIndex}.");
            // TriangleVertexIndex is used directly as an index into points; only a strictly
            // positive position gives true, so a point on the line gives false.
            var line = new Line2D(points[I0], points[I1]);
            return line.GetPointPosition(points[TriangleVertexIndex]) > 0d;
        }

        [Pure]
        public IEnumerable<int> AsEnumerableIndexes() {
            yield return I0; 
            yield return I1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), Pure]
        public int[] AsIndexArray() => new[] {I0, I1};

        public bool Equals(PlaneIndexedNonDirectedEdge other) {
            return (I0 == other.I0 && I1 == other.I1)
                   || (I0 == other.I1 && I1 == other.I0);
        }

        public override bool Equals(object obj) {
            return obj is PlaneIndexedNonDirectedEdge other && Equals(other);
        }

        public override int GetHashCode() {
            // A sum is symmetric, so swapped edges get the same hash, as Equals requires;
            // different edges with equal sums, such as [0 3] and [1 2], share a hash.
            return I0 + I1;
        }

        public static bool operator ==(PlaneIndexedNonDirectedEdge left,
                                       PlaneIndexedNonDirectedEdge right) =>
            left.Equals(right);

        public static bool operator !=(PlaneIndexedNonDirectedEdge left,
                                       PlaneIndexedNonDirectedEdge right) =>
            !left.Equals(right);

        public override string ToString() => $"[{I0} {I1}]";
    }
}
