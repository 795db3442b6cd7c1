/*
 * Holds the outcome of a polygon area run: a point list, a triangle list and a PolygonAreaInfo.
 * Each is required to be non-null and is exposed read-only.
 */
using System;
using System.Collections.Generic;

using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.PolygonArea
{
    public class PolygonAreaResults
    {
        /// <summary>
        /// Stores the given list references as they are, so later changes made through another
        /// reference to those lists show up here.
        /// </summary>
        public PolygonAreaResults([NotNull]IReadOnlyList<Point3D> points, [NotNull]IReadOnlyList<PlaneIndexedTriangle> triangles, [NotNull] PolygonAreaInfo info)
        {
            Points = points ?? throw new ArgumentNullException(nameof(points));
            Triangles = triangles ?? throw new ArgumentNullException(nameof(triangles));
            Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        public IReadOnlyList<PlaneIndexedTriangle> Triangles { get; }

        public IReadOnlyList<Point3D> Points { get; }

        public PolygonAreaInfo Info { get; }

        /// <summary>
        /// The summary gives counts only, followed by Info's own text.
        /// </summary>
        public override string ToString() => $"Points={Points.Count} Triangles={Triangles.Count} {Info}";
    }
}
