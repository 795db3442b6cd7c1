/*
 * Keeps one cut path as a list of points on mesh edges and reorders a set of open paths into one
 * chain by nearest ends. OrderOpenPaths reads each path's end positions through GetFirstLastPoint
 * and arranges lightweight PathInfo3D copies. Only at the end does it reverse the Points of
 * flipped paths and refill the caller's list. Every path must be open and non-empty, and the
 * vertices its end edges use must be defined, or an exception is thrown.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.PolygonArea {
    public class MeshPath3D {
        /// <summary>
        /// Copy of a path's end positions and its index in the caller's list. IsReversed records
        /// that the ends were swapped, so the real path is reversed once at the end.
        /// </summary>
        private struct PathInfo3D {
            public Point3D Pt0;
            public Point3D Pt1;
            public readonly int PathIndex;
            public bool IsReversed;

            public PathInfo3D(Point3D pt0, Point3D pt1, int pathIndex, bool isReversed = false) {
                Pt0 = pt0;
                Pt1 = pt1;
                PathIndex = pathIndex;
                IsReversed = isReversed;
            }

            public void Reverse() {
                MathUtilities.Swap(ref Pt0, ref Pt1);
                IsReversed = !IsReversed;
            }
        }

        public bool IsClosed { get; }
        public List<WeightedEdgePoint> Points { get; } = new List<WeightedEdgePoint>();

        public MeshPath3D(bool isClosed) {
            IsClosed = isClosed;
        }

        internal void Reverse() {
            Points.Reverse();
        }

        [Pure]
        private (Point3D, Point3D) GetFirstLastPoint(IReadOnlyList<Point3D?> vertices) {
            if (Points.Count == 0)
                throw new InvalidOperationException("At least one point is needed.");
            if (IsClosed)
                throw new InvalidOperationException(
                    "Closed path does not have a starting point.");
            return (Points[0].GetPoint(vertices),
                Points[Points.Count - 1].GetPoint(vertices));
        }

        public static void OrderOpenPaths(List<MeshPath3D> openPaths,
                                          IReadOnlyList<Point3D?> vertices) {
            // Coordinate sums pick the starting end: for ends (1,2,3) and (0,0,1) the sums are 6
            // and 1, so the second end starts the chain.
            double GetMinCoord0(PathInfo3D info)
                => info.Pt0.X + info.Pt0.Y + info.Pt0.Z;
            double GetMinCoord1(PathInfo3D info)
                => info.Pt1.X + info.Pt1.Y + info.Pt1.Z;

            if (openPaths.Count == 0)
                return;

            var info = new List<PathInfo3D>(openPaths.Count);
            for (int i = 0; i < openPaths.Count; i++) {
                var path = openPaths[i];
                if (path.IsClosed)
                    throw new InvalidOperationException($"Path[{i}] is closed.");
                var (pt0, pt1) = path.GetFirstLastPoint(vertices);
                info.Add(new PathInfo3D(pt0, pt1, i));
            }

            int minIdx0 = info.MinIndexBy(GetMinCoord0, out _);
            int minIdx1 = info.MinIndexBy(GetMinCoord1, out _);
            PathInfo3D resPath;
            // The comparison is strict, so on equal sums the Pt1 end wins, and that path is
            // reversed so the chosen end becomes the chain start.
            if (GetMinCoord0(info[minIdx0]) < GetMinCoord1(info[minIdx1])) {
                resPath = info[minIdx0];
                info.RemoveAt(minIdx0);
            } else {
                resPath = info[minIdx1];
                // Reverse acts on the local copy, which is what goes into orderedPaths; the info
                // entry is removed right after.
                resPath.Reverse();
                info.RemoveAt(minIdx1);
            }

            var orderedPaths = new List<PathInfo3D>(info.Count) {resPath};
            while (info.Count > 0) {
                // The chain grows at both ends: pt0 is the free start of the first path and pt1
                // the free end of the last.
                var pt0 = orderedPaths[0].Pt0;
                var pt1 = orderedPaths[orderedPaths.Count - 1].Pt1;
                int minIdx_XapX = info.MinIndexBy(i => pt0.DistanceTo(i.Pt0),
                    out _);
                int minIdx_XapY = info.MinIndexBy(i => pt0.DistanceTo(i.Pt1),
                    out _);
                int minIdx_YapX = info.MinIndexBy(i => pt1.DistanceTo(i.Pt0),
                    out _);
                int minIdx_YapY = info.MinIndexBy(i => pt1.DistanceTo(i.Pt1),
                    out _);
                double dist_XapX = pt0.DistanceTo(info[minIdx_XapX].Pt0);
                double dist_XapY = pt0.DistanceTo(info[minIdx_XapY].Pt1);
                double dist_YapX = pt1.DistanceTo(info[minIdx_YapX].Pt0);
                double dist_YapY = pt1.DistanceTo(info[minIdx_YapY].Pt1);
                (int, double)[] indexDistPairs = {
                    (minIdx_XapX, dist_XapX),
                    (minIdx_XapY, dist_XapY),
                    (minIdx_YapX, dist_YapX),
                    (minIdx_YapY, dist_YapY)
                };
                // The four candidates are the nearest Pt0 and the nearest Pt1 to the front, and
                // the nearest Pt0 and the nearest Pt1 to the back. The smallest distance chooses
                // the path, and its position in the array chooses the case below.
                int minIndex = indexDistPairs.MinIndexBy(p => p.Item2, out _);
                int actualIndex = indexDistPairs[minIndex].Item1;
                var actPath = info[actualIndex];
                // Case 0 flips the path so its Pt1 meets the front; case 1 already ends there;
                // case 2 already starts at the back; case 3 flips so its Pt0 meets the back.
                switch (minIndex) {
                    case 0:
                        actPath.Reverse();
                        orderedPaths.Insert(0, actPath);
                        break;
                    case 1:
                        orderedPaths.Insert(0, actPath);
                        break;
                    case 2:
                        orderedPaths.Add(actPath);
                        break;
                    case 3:
                        actPath.Reverse();
                        orderedPaths.Add(actPath);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }

                info.RemoveAt(actualIndex);
            }

            var newOpenPaths = new MeshPath3D[orderedPaths.Count];
            for (int i = 0; i < orderedPaths.Count; i++) {
                var currInfo = orderedPaths[i];
                // PathIndex leads back to the original MeshPath3D, whose Points are reversed in
                // place if its info was flipped.
                var currPath = openPaths[currInfo.PathIndex];
                if (currInfo.IsReversed)
                    currPath.Reverse();
                newOpenPaths[i] = currPath;
            }

            // The same list instance is refilled, keeping its count but in the new order.
            openPaths.Clear();
            openPaths.AddRange(newOpenPaths);
        }

        public override string ToString()
            => $"{nameof(IsClosed)}={IsClosed} "
                + string.Join("; ", Points);
    }
}
