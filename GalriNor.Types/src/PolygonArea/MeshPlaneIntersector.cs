/*
 * Cuts a triangle mesh with a plane and returns the cut as paths of points on mesh edges.
 * Intersect turns each vertex into a signed distance to the normalized plane, and GetCrossingFaces
 * keys each cut face by one of its crossing edges. GetEdgePathAndRemove walks face to face through
 * shared edges, consuming those entries, and ChainEdgePaths joins pieces that end on the same
 * edge. ConstructGeometricPaths turns each edge into a weight along it. Faces touching a null
 * vertex are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Planes;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea {
    public static class MeshPlaneIntersector {
        [Pure]
        public static List<MeshPath3D> Intersect(IReadOnlyList<Point3D?> vertices,
                                                 IReadOnlyList<PlaneIndexedTriangle> faces,
                                                 ParametricPlane3D plane) {
            var nPlane = plane.As1Normalized();
            var vertexOffsets = vertices.ConvertAllToArray(pt => pt == null
                ? (double?)null
                : nPlane.SignedDistanceTo(pt.Value));
            var edgePaths = GetEdgePaths(faces, vertexOffsets);
            ChainEdgePaths(ref edgePaths);
            return ConstructGeometricPaths(edgePaths, vertexOffsets);
        }

        [Pure]
        private static List<List<OrientedEdge>> GetEdgePaths(
            IReadOnlyList<PlaneIndexedTriangle> faces,
            IReadOnlyList<double?> vertexOffsets) {
            var crossingFaces = GetCrossingFaces(faces, vertexOffsets);
            var edgePaths = new List<List<OrientedEdge>>();
            while (crossingFaces.Count > 0)
                edgePaths.Add(GetEdgePathAndRemove(crossingFaces));
            return edgePaths;
        }

        [Pure]
        private static Dictionary<OrientedEdge, int> GetCrossingFaces(
            IReadOnlyList<PlaneIndexedTriangle> faces,
            IReadOnlyList<double?> vertexOffsets) {
            var crossingDict = new Dictionary<OrientedEdge, int>(
                (int)Math.Sqrt(faces.Count));
            foreach (var face in faces) {
                var offsetA = vertexOffsets[face.IdxA];
                var offsetB = vertexOffsets[face.IdxB];
                var offsetC = vertexOffsets[face.IdxC];
                if (offsetA == null || offsetB == null || offsetC == null)
                    continue;
                // A negative product means strictly opposite signs; a vertex exactly on the plane
                // (offset 0) never counts as a crossing.
                var reVal = offsetA * offsetB;
                int faceHasInbetween = reVal < 0d ? 1 : 0;
                reVal = offsetB * offsetC;
                int faceHasInbetweenB = reVal < 0d ? 1 : 0;
                if (faceHasInbetween == 0 && faceHasInbetweenB == 0)
                    continue;
                // Picks the vertex alone on its side of the plane: A-B and B-C both crossing gives
                // 1 - 1 + 1 = 1 (B), only A-B gives 0 - 1 + 1 = 0 (A), and only B-C gives 1 - 0 +
                // 1 = 2 (C).
                int midVtxIndex = faceHasInbetweenB - faceHasInbetween + 1;
                reVal = vertexOffsets[face[midVtxIndex]];
                int isEdgeOnIntervalRight = reVal > 0d ? 1 : 0;
                // The other two positions are ordered by the lone vertex's side. Lone position 1
                // with a positive offset gives intIndex0 0 and intIndex1 2, so the key is
                // face[0]->face[1] and the value is face[2]; a negative offset swaps them to 2 and
                // 0.
                int intIndex0 = midVtxIndex + 1 + isEdgeOnIntervalRight;
                if (intIndex0 > 2)
                    intIndex0 -= 3;
                int intIndex1 = midVtxIndex + 2 - isEdgeOnIntervalRight;
                if (intIndex1 > 2)
                    intIndex1 -= 3;
                // The value vertex forms the second crossing edge with the lone vertex;
                // Dictionary.Add throws if two faces produce the same key.
                crossingDict.Add(new OrientedEdge(face[intIndex0],
                        face[midVtxIndex]),
                    face[intIndex1]);
            }

            return crossingDict;
        }

        /// <summary>
        /// The walk only goes forward from an arbitrary first entry. When it reaches the face that
        /// shares the start key edge, that key is already removed, so the walk stops and the final
        /// edge, once aligned, equals the first, which later marks the path closed. It also stops
        /// where a neighbour stored the shared edge as its value, so one curve may come out in
        /// pieces.
        /// </summary>
        private static List<OrientedEdge> GetEdgePathAndRemove(
            IDictionary<OrientedEdge, int> crossingFaces) {
            var crossingEntries = crossingFaces.First();
            var edgePath = new List<OrientedEdge> {crossingEntries.Key};
            int lastPoint = crossingEntries.Value;
            while (TryGetNextPointAndRemove(ref crossingEntries,
                crossingFaces)) {
                edgePath.Add(crossingEntries.Key);
                lastPoint = crossingEntries.Value;
            }

            // Adds the exit edge of the last face, so a path has one edge more than the faces it
            // visited.
            var lastEdge = new OrientedEdge(edgePath[edgePath.Count - 1].I1,
                lastPoint);
            edgePath.Add(lastEdge);
            // Puts the smaller index first, so an edge reached from either direction compares
            // equal; chaining and the closure test rely on this.
            for (int i = 0; i < edgePath.Count; i++) {
                var edge = edgePath[i];
                AlignEdge(ref edge);
                edgePath[i] = edge;
            }

            return edgePath;
        }

        private static bool TryGetNextPointAndRemove(
            ref KeyValuePair<OrientedEdge, int> currentFace,
            IDictionary<OrientedEdge, int> crossingFaces) {
            // This is the face's second crossing edge, from the lone vertex to the value vertex;
            // the neighbour may have stored it in either direction, so both are tried.
            var directedCurrEdge = new OrientedEdge(
                currentFace.Key.I1,
                currentFace.Value);
            // Removed before the lookup, so no face is visited twice.
            crossingFaces.Remove(currentFace.Key);
            if (crossingFaces.TryGetValue(directedCurrEdge, out var nextIdx)) {
                currentFace = new KeyValuePair<OrientedEdge, int>(
                    directedCurrEdge,
                    nextIdx);
                return true;
            }

            directedCurrEdge = new OrientedEdge(directedCurrEdge.I1,
                directedCurrEdge.I0);
            if (crossingFaces.TryGetValue(directedCurrEdge, out nextIdx)) {
                currentFace = new KeyValuePair<OrientedEdge, int>(
                    directedCurrEdge,
                    nextIdx);
                return true;
            }

            return false;
        }

        private static void AlignEdge(ref OrientedEdge edge) {
            if (edge.I0 > edge.I1)
                edge = new OrientedEdge(edge.I1, edge.I0);
        }

        private static void ChainEdgePaths(
            ref List<List<OrientedEdge>> edgePaths) {
            if (edgePaths.Count == 0)
                return;
            // Greedy merge: each unused piece starts a chain, and pieces are attached until none
            // matches either end.
            var usedPaths = new bool[edgePaths.Count];
            var orderedChains = new List<List<OrientedEdge>>();
            while (TryGetFirstUnused(edgePaths, usedPaths,
                out var currentChain)) {
                while (InsertConnectingEdgePath(edgePaths, usedPaths,
                    currentChain)) { }
                orderedChains.Add(currentChain);
            }

            edgePaths = orderedChains;
        }

        private static bool TryGetFirstUnused<T>(IReadOnlyList<T> items,
                                                 IList<bool> usedItems,
                                                 out T startItem) {
            for (int i = 0; i < items.Count; i++) {
                if (usedItems[i])
                    continue;
                startItem = items[i];
                usedItems[i] = true;
                return true;
            }

            startItem = default;
            return false;
        }

        private static bool InsertConnectingEdgePath(
            IReadOnlyList<List<OrientedEdge>> edgePaths, IList<bool> usedPaths,
            List<OrientedEdge> currentChain) {
            for (int i = 0; i < edgePaths.Count; i++) {
                if (usedPaths[i])
                    continue;
                var currEdge = edgePaths[i];
                var currFirstEdge = currEdge[0];
                var currLastEdge = currEdge[currEdge.Count - 1];
                var chainFirstEdge = currentChain[0];
                var chainLastEdge = currentChain[currentChain.Count - 1];

                // The shared edge is kept once: Skip(1) or Take(Count - 1) drops it from the
                // attached piece, which is reversed when it touches the chain with its other end.
                if (currFirstEdge == chainLastEdge)
                    currentChain.AddRange(currEdge.Skip(1));
                else if (currLastEdge == chainLastEdge)
                    currentChain.AddRange(Enumerable.Reverse(currEdge).Skip(1));
                else if (currLastEdge == chainFirstEdge)
                    currentChain.InsertRange(0,
                        currEdge.Take(currEdge.Count - 1));
                else if (currFirstEdge == chainFirstEdge)
                    currentChain.InsertRange(0,
                        Enumerable.Reverse(currEdge).Take(currEdge.Count - 1));
                else continue;
                usedPaths[i] = true;
                return true;
            }

            return false;
        }

        [Pure]
        private static List<MeshPath3D> ConstructGeometricPaths(
            IReadOnlyList<List<OrientedEdge>> edgePaths,
            IReadOnlyList<double?> vertexOffsets) {
            var meshPaths = new List<MeshPath3D>();
            foreach (var edgePath in edgePaths) {
                // A path whose first and last edges are equal is a loop; its first point is
                // skipped because it repeats the last.
                bool isClosed = edgePath[0] == edgePath[edgePath.Count - 1];
                var meshPath = new MeshPath3D(isClosed);
                bool removeInit = isClosed;
                foreach (var edge in edgePath) {
                    if (!removeInit) {
                        // Linear zero crossing measured from I0: offsets 2 and -6 give 2 / 8 =
                        // 0.25. Crossing edges have opposite-sign offsets, so the denominator is
                        // not zero and the weight lies between 0 and 1; a null offset yields no
                        // point.
                        var portion = vertexOffsets[edge.I0] /
                                      (vertexOffsets[edge.I0] -
                                       vertexOffsets[edge.I1]);
                        if (portion != null) {
                            var weightedEdge = new WeightedEdgePoint(edge,
                                portion.Value);
                            meshPath.Points.Add(weightedEdge);
                        }
                    } else
                        removeInit = false;
                }

                meshPaths.Add(meshPath);
            }

            return meshPaths;
        }
    }
}
