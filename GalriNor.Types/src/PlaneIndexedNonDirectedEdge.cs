/*
 * Names an edge by two indices into an outside point list and treats it as undirected: equality
 * and hashing ignore the order of I0 and I1. A third optional index names the triangle vertex
 * opposite the edge, which only IsEdgeCcw needs. The point lookups all index the caller's list
 * directly, so an index out of range fails inside that list.
 */
using System;
// ReSharper disable InconsistentNaming

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types
{
    public readonly struct PlaneIndexedNonDirectedEdge : IEquatable<PlaneIndexedNonDirectedEdge>
    {
        public int I0 { get; }
        public int I1 { get; }
        public int TriangleVertexIndex { get; }

        /// <summary>
        /// The default -1 marks the opposite vertex as unknown.
        /// </summary>
        public PlaneIndexedNonDirectedEdge(int i0, int i1, int triangleVertexIndex = -1)
        {
            I0 = i0;
            I1 = i1;
            TriangleVertexIndex = triangleVertexIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public void GetPoints<T>(IReadOnlyList<T> points, out T e0, out T e1)
            where T : struct
        {
            e0 = points[I0];
            e1 = points[I1];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public bool GetValidPoints<T>(IReadOnlyList<T?> points, ref T e0, ref T e1)
            where T : struct
        {
            // If either point is null the method returns false before writing anything, so e0 and
            // e1 keep the caller's values.
            var v = points[I0];
            if (!v.HasValue)
                return false;
            var v2 = points[I1];
            if (!v2.HasValue)
                return false;
            e0 = v.Value;
            e1 = v2.Value;
            return true;
        }

        [Pure]
        public bool IsEdgeCcw(IReadOnlyList<Point2D> points)
        {
            // Orientation is judged from the opposite vertex, so without it there is nothing to
            // test.
            if (TriangleVertexIndex < 0)
            {
                throw new InvalidOperationException($"For this operation the source triangle vertex must be known, but is {TriangleVertexIndex}.");
            }
            var line = new Line2D(points[I0], points[I1]);
            var p = points[TriangleVertexIndex];
            // Only a strictly positive position from Line2D.GetPointPosition counts, so an
            // opposite vertex lying on the line gives false.
            var position = line.GetPointPosition(p);
            return position > 0;
        }

        [UsedImplicitly]
        [Pure]
        public IEnumerable<int> AsEnumerableIndexes()
        {
            yield return I0;
            yield return I1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public int[] AsIndexArray()
        {
            return new[] { I0, I1 };
        }

        public bool Equals(PlaneIndexedNonDirectedEdge other)
        {
            // Edges [2 5] and [5 2] are equal, and TriangleVertexIndex is left out of the test.
            return (I0 == other.I0 && I1 == other.I1) || (I0 == other.I1 && I1 == other.I0);
        }

        public override bool Equals(object obj)
        {
            return obj is PlaneIndexedNonDirectedEdge other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The sum keeps in step with the order-free equality: [2 5] and [5 2] both give 7. [3
            // 4] also gives 7, and Equals then tells those edges apart.
            return I0 + I1;
        }

        public static bool operator ==(PlaneIndexedNonDirectedEdge left, PlaneIndexedNonDirectedEdge right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PlaneIndexedNonDirectedEdge left, PlaneIndexedNonDirectedEdge right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"[{I0} {I1}]";
        }
    }
}
