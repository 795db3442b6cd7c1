/*
 * Builds a textured 3D mesh from detected points: world points become vertices, the matching
 * camera image points become texture coordinates into camera 0's image, and the triangles become
 * indices. It also keeps the world points as inlier markers, filtered to those referenced by a
 * triangle index, with a per-point shown flag. The filter runs once at construction. It runs again
 * whenever the mesh's TriangleIndices change, but only if hiding of non-triangulated points was
 * requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using Point3D = GalriNor.Types.Geometry.Point3D;
using MPoint3D = System.Windows.Media.Media3D.Point3D;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class PointDetectionResultVisual3dVm : INotifyPropertyChanged
    {
        private readonly MPoint3D[] _inlierMPoints;
        /// <summary>
        /// Controls only the refiltering on later TriangleIndices changes; the initial filter in
        /// the constructor runs regardless.
        /// </summary>
        private readonly bool _hideNotTriangulatedPoints;


        public PointDetectionResultVisual3dVm(
            IReadOnlyList<Point2D> cameraPoints, 
            IReadOnlyList<Point3D> worldPoints, 
            IReadOnlyList<PlaneIndexedTriangle> triangles,
            TextureMaterialCache textureMaterialCache,
            bool hideNotTriangulatedPoints)
        {
            _hideNotTriangulatedPoints = hideNotTriangulatedPoints;


            // Background mesh - this is rendered from camera (texture material cache is assumed to cache only one element, camera index 0).
            Size2I? imageSize = textureMaterialCache.GetImageSize(0);
            // Without the image size the texture coordinates cannot be mapped into the image, so
            // construction fails here.
            if (imageSize == null)
            {
                throw new ArgumentNullException(nameof(imageSize));
            }

            MeshGeometryVm meshGeometryVm = CreateMeshGeometry(cameraPoints, worldPoints, triangles, imageSize.Value);
            System.Windows.Media.Media3D.Material material = textureMaterialCache.GetMaterial(0);

            meshGeometryVm.ImageMaterial = material;
            MeshGeometry = meshGeometryVm;
            MeshGeometry.PropertyChanged += MeshGeometryOnPropertyChanged;


            // One entry per world point in input order, so a triangle index addresses the same
            // point here as in the mesh.
            _inlierMPoints = worldPoints.Select(item => item.ToMPoint3D()).ToArray();

            if (MeshGeometry.TriangleIndices == null)
            {
                throw new InvalidOperationException("Logic error - triangle indices must be assigned at this point.");
            }

            UpdateInlierPoints(MeshGeometry.TriangleIndices);

        }


        public MeshGeometryVm MeshGeometry { get; }

        private Point3DCollection _inlierPointsFiltered = new Point3DCollection();
        public Point3DCollection InlierPointsFiltered
        {
            get => _inlierPointsFiltered;
            private set
            {
                if (Equals(_inlierPointsFiltered, value)) return;
                _inlierPointsFiltered = value;
                OnPropertyChanged();
            }
        }


        private IReadOnlyList<bool> _shownInlierPointsFlags = Array.Empty<bool>();
        public IReadOnlyList<bool> ShownInlierPointsFlags
        {
            get => _shownInlierPointsFlags;
            private set
            {
                if (Equals(_shownInlierPointsFlags, value)) return;
                _shownInlierPointsFlags = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Requires equal counts of camera and world points; with none, an empty mesh view model is
        /// returned. Two extra vertices copying the first world point are appended after the n real
        /// ones, paired with texture coordinates (0,0) and (1,1). Indices 0..n-1 therefore still
        /// match both inputs, e.g. 3 points give 5 vertices and 5 texture points.
        /// </summary>
        private static MeshGeometryVm CreateMeshGeometry(
            IReadOnlyList<Point2D> cameraPoints,
            IReadOnlyList<Point3D> worldPoints,
            IReadOnlyList<PlaneIndexedTriangle> triangles,
            Size2I imageSize)
        {
            if (cameraPoints.Count != worldPoints.Count) throw new ArgumentException("Camera point count mismatch.");
            if (cameraPoints.Count == 0) return new MeshGeometryVm();

            MPoint3D[] pointsMp = worldPoints.Select(item => item.ToMPoint3D()).Concat(new MPoint3D[]{worldPoints[0].ToMPoint3D(), worldPoints[0].ToMPoint3D()}).ToArray();
            int[] indicesArray = triangles.SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC }).ToArray();
            Point[] mappingTextureArray = cameraPoints.Select(item => item.ToImageTextureMPoint(imageSize)).Concat(new Point[]{new Point(0, 0), new Point(1, 1)}).ToArray();

            MeshGeometryVm meshGeometryVm = new MeshGeometryVm();
            meshGeometryVm.Update(pointsMp, indicesArray, mappingTextureArray, null);
            // The textured mesh is shown only when at least one triangle exists.
            meshGeometryVm.ImageMeshGeometryVisible = triangles.Count > 0;

            return meshGeometryVm;
        }

        private void MeshGeometryOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_hideNotTriangulatedPoints && args.PropertyName == nameof(MeshGeometry.TriangleIndices))
            {
                if (MeshGeometry.TriangleIndices != null)
                {
                    UpdateInlierPoints(MeshGeometry.TriangleIndices);
                }
            }
        }

        /// <summary>
        /// Marks each point referenced by any triangle index. For example, 4 points with indices
        /// {0,1,2} give flags [true, true, true, false], and the filtered collection holds the
        /// first three points. New instances are assigned each time, so both properties raise their
        /// notifications.
        /// </summary>
        private void UpdateInlierPoints(System.Windows.Media.Int32Collection triangleIndices)
        {
            bool[] inlierFlags = new bool[_inlierMPoints.Length];
            foreach (int index in triangleIndices) inlierFlags[index] = true;
            ShownInlierPointsFlags = inlierFlags;

            Point3DCollection filtered = new Point3DCollection(_inlierMPoints.Length);
            foreach(MPoint3D item in _inlierMPoints.Where((_, id) => inlierFlags[id])) filtered.Add(item);
            InlierPointsFiltered = filtered;
        }


        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
