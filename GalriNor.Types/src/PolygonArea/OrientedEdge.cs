/*
 * Directed pair of vertex indexes whose equality respects order, so 1->2 and 2->1 are different
 * dictionary keys and different path end edges.
 */
using System;
using System.Runtime.CompilerServices;

namespace GalriNor.Types.PolygonArea {
    public readonly struct OrientedEdge : IEquatable<OrientedEdge> {
        public readonly int I0;
        public readonly int I1;

        public OrientedEdge(int i0, int i1) {
            I0 = i0;
            I1 = i1;
        }

        public bool Equals(OrientedEdge other) {
            return I0 == other.I0 && I1 == other.I1;
        }

        public override bool Equals(object obj) {
            return obj is OrientedEdge other && Equals(other);
        }

        public override int GetHashCode() {
            // The multiplication may wrap around; unchecked keeps it from throwing when overflow
            // checking is on.
            unchecked { return (I0 * 397) ^ I1; }
        }

        public static bool operator ==(OrientedEdge left, OrientedEdge right)
            => left.Equals(right);

        public static bool operator !=(OrientedEdge left, OrientedEdge right)
            => !left.Equals(right);

        public override string ToString() => $"[{I0}->{I1}]";
    }
}
