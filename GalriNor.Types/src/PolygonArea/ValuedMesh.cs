/*
 * Holds a triangle mesh whose points each carry an optional value, plus a camera-pixel
 * specialisation with a shared empty instance. The constructor rejects null lists and requires
 * equal point and value counts, so Values[i] belongs to Points[i].
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalriNor.Types.Calibration;
using GalriNor.Types.Utilities;

namespace GalriNor.Types.PolygonArea
{
    [ImmutableObject(true)]
    public class ValuedMesh<T>
    {
        public IReadOnlyList<T> Points { get; }
        public IReadOnlyList<PlaneIndexedTriangle> Triangles { get; }
        public IReadOnlyList<double?> Values { get; }

        public ValuedMesh(
            IReadOnlyList<T> points, IReadOnlyList<PlaneIndexedTriangle> triangles, IReadOnlyList<double?> values)
        {
            Points = points ?? throw new ArgumentNullException(nameof(points));
            Triangles = triangles ?? throw new ArgumentNullException(nameof(triangles));
            Values = values ?? throw new ArgumentNullException(nameof(values));
            if (points.Count != values.Count)
            {
                throw new ArgumentException("Points and values count mismatch.");
            }
        }

        /// <summary>
        /// Builds a mesh with no points, triangles or values, which passes the count check because
        /// both counts are 0.
        /// </summary>
        public ValuedMesh() : this(Array.Empty<T>(), Array.Empty<PlaneIndexedTriangle>(), Array.Empty<double?>())
        {
        }
    }

    [ImmutableObject(true)]
    public class MeshCameraPx : ValuedMesh<CameraPointPx?>
    {
        public MeshCameraPx(
            IReadOnlyList<CameraPointPx?> points,
            IReadOnlyList<PlaneIndexedTriangle> triangles,
            IReadOnlyList<double?> values) : base(points, triangles, values) { }

        // ReSharper disable once UnusedMember.Global
        public MeshCameraPx() { }

        /// <summary>
        /// Created once, so every read of Empty returns the same instance, which holds empty
        /// arrays.
        /// </summary>
        public static MeshCameraPx Empty { get; } = new MeshCameraPx();
    }
}
