using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixToolkit.Wpf;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using Point3D = GalriNor.Types.Geometry.Point3D;

namespace HelixHelper.ViewModels
{
    /// <summary>
    /// Common base class for simple 3D objects, with mesh built from triangles.
    /// </summary>
    public class AreaVisual3dVmBase : ProbeVisual3dVmBase
    {
        /// <summary>
        /// True camera image sizes.
        /// </summary>
        private readonly IReadOnlyList<Size2I> _imageSizes;

        /// <summary>
        /// Preallocated mesh geometries.
        /// </summary>
        private readonly MeshGeometryVm[] _meshGeometries;

        /// <summary>
        /// Count of 3D points in the area mesh.
        /// </summary>
        private int _meshPointCount;

        /// <summary>
        /// List of all triangles defining this 3D object.
        /// </summary>
        private IReadOnlyList<PlaneIndexedTriangle> _meshTriangles;

        /// <summary>
        /// List of all detected edges between triangles of the object.
        /// </summary>
        private HashSet<PlaneIndexedNonDirectedEdge> _indexedEdges;

        /// <summary>
        /// Preallocated edge points. If preallocated edge points are null (i.e. specifying edges is disabled), no edges will be generated or displayed.
        /// </summary>
        private Point3DCollection _edges;

        /// <summary>
        /// When true, indicates that the size of <see cref="_edges"/> cannot increase anymore because it might break whole display.
        /// </summary>
        private bool _edgesLocked;

        /// <summary>
        /// Preallocated table of contour representations
        /// </summary>
        private MeshContourVm[] _meshContours = Array.Empty<MeshContourVm>();

        /// <summary>
        /// Currently used color map brush.
        /// </summary>
        private Brush _colorScaleBrush;

        /// <summary>
        /// Currently used display opacity for value map material.
        /// </summary>
        private double ColorScaleOpacity => IsColorScaleMaterialOpaque ? 1 : 0.5;

        /// <summary>
        /// Indicates, whether the color scale material is opaque.
        /// </summary>
        private bool _isColorScaleMaterialOpaque;

        /// <summary>
        /// Keeps information, whether to display value map or image on the surface.
        /// </summary>
        private bool _isColorMapHidden;
        
        /// <summary>
        /// Custom range minimum value.
        /// </summary>
        private double _customRangeMin;

        /// <summary>
        /// Custom range maximum value.
        /// </summary>
        private double _customRangeMax;
        
        /// <summary>
        /// Indicates what range should be used for the color map.
        /// </summary>
        private ScaleRangeType _scaleRangeType = ScaleRangeType.Local;

        /// <summary>
        /// When the color map is enabled, sets how opaque material should be used. Opaque material hides the image displayed.
        /// </summary>
        public bool IsColorScaleMaterialOpaque
        {
            get => _isColorScaleMaterialOpaque;
            set
            {
                if (value == _isColorScaleMaterialOpaque) return;

                _isColorScaleMaterialOpaque = value;
                OnPropertyChanged(nameof(ColorScaleOpacity));
                OnPropertyChanged(nameof(IsColorScaleMaterialOpaque));

                if (_colorScaleBrush != null)
                {
                    // update material with the new opacity
                    SetColorScale(_colorScaleBrush);
                }
            }
        }

        /// <summary>
        /// Indicates, whether this object is shown in the view.
        /// </summary>
        public override bool IsShown => base.IsShown;

        /// <summary>
        /// Representation of the object in the 3D view, may be null when this object is not shown.
        /// </summary>
        public MeshGeometryVm[] MeshGeometries => IsShown ? _meshGeometries : null;

        /// <summary>
        /// Representation of the contours in the 3D view, null when this object is not shown.
        /// </summary>
        public MeshContourVm[] MeshContours
        {
            get => IsShown ? _meshContours : null;
            private set
            {
                if (Equals(_meshContours, value)) return;
                _meshContours = value ?? throw new ArgumentNullException(nameof(value));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Representation of a wireframe mesh, displaying edges of each triangle. May be null, when <see cref="MeshGeometries"/> are.
        /// </summary>
        public Point3DCollection Edges
        {
            get => IsShown ? _edges : null;
            private set
            {
                if (Equals(_edges, value)) return;
                _edges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        protected AreaVisual3dVmBase(IDisplayCoordinatesMapper coordinatesMapper, IReadOnlyList<Size2I> imageSizes,
            string id, string displayName, int meshPointCount,
            IReadOnlyList<PlaneIndexedTriangle> meshTriangles, bool edgesEnabled, bool vectorsEnabled) : base(
            coordinatesMapper, id, displayName, vectorsEnabled ? meshPointCount : 0)
        {
            // Index i lines up with camera i and with _meshGeometries[i].
            _imageSizes = imageSizes;
            _meshPointCount = meshPointCount;
            _meshTriangles = meshTriangles;
            _indexedEdges = null;

            // prepare preallocated mesh geometries
            int meshCount = coordinatesMapper?.CameraCount > 1 ? coordinatesMapper.CameraCount + 1 : 1;
            _meshGeometries = new MeshGeometryVm[meshCount];

            // prepare preallocated edges
            ReinitializeEdges(edgesEnabled ? meshTriangles.Count * 3 / 2 : 0);

            for (int i = 0; i < _meshGeometries.Length; i++)
            {
                _meshGeometries[i] = new MeshGeometryVm();
            }
        }

        /// <summary>
        /// Gets the bounding box of the object.
        /// </summary>
        public override Rect3D? GetBoundingBox()
        {
            var rect = Rect3D.Empty;

            // Every mesh must have committed positions; a null Positions list throws, so this runs
            // only after UpdatePositions.
            var cameraPoints = _meshGeometries
                .SelectMany(item => item.Positions ?? throw new InvalidOperationException("Logic error."));

            foreach (var point in cameraPoints)
            {
                rect.Union(point);
            }

            // Empty when no mesh holds a valid point, reported as null rather than as
            // Rect3D.Empty.
            return rect.IsEmpty ? null : rect;
        }

        /// <summary>
        /// Updates this 3D object to display the new zoom value. Areas do not support this.
        /// </summary>
        public override void SetCurrentZoom(double zoomValue)
        {
            // we should not care to 3D areas
        }

        /// <summary>
        /// Sets a brush, used to colorize this 3D object.
        /// </summary>
        public void SetColorScale(Brush colorScaleBrush)
        {
            // apply the color scale texture
            var material = MaterialHelper.CreateMaterial(colorScaleBrush, null, null, ColorScaleOpacity);

            foreach (var meshGeometry in _meshGeometries)
            {
                meshGeometry.MapMaterial = material;
            }

            // Kept so a later opacity change can rebuild the material from the same brush.
            _colorScaleBrush = colorScaleBrush;
        }

        /// <summary>
        /// Sets scale range parameters.
        /// </summary>
        public void SetScaleRangeParameters(ScaleRangeType scaleRangeType, double customRangeMin, double customRangeMax)
        {
            _scaleRangeType = scaleRangeType;
            _customRangeMin = customRangeMin;
            _customRangeMax = customRangeMax;
        }

        /// <summary>
        /// Changes the visibility of image surfaces and value map surfaces.
        /// </summary>
        public void SetDisplayMode(bool isImageMeshGeometryVisible, bool isMapMeshGeometryVisible)
        {
            _isColorMapHidden = !isMapMeshGeometryVisible;

            foreach (var meshGeometry in _meshGeometries)
            {
                meshGeometry.ImageMeshGeometryVisible = isImageMeshGeometryVisible;
                meshGeometry.MapMeshGeometryVisible = isMapMeshGeometryVisible;
            }

            foreach (var contour in _meshContours)
            {
                // When the color map is hidden, contours take their color from the scale so values
                // stay readable.
                contour.UseScaleColor = !isMapMeshGeometryVisible;
            }

            // Opaque only when the map is shown alone; with the image visible, the map is drawn at
            // half opacity over it.
            IsColorScaleMaterialOpaque = !isImageMeshGeometryVisible & isMapMeshGeometryVisible;
        }

        /// <summary>
        /// Changes the mesh used to display the 3D object.
        /// </summary>
        protected void ReinitializeMesh(int meshPointCount, IReadOnlyList<PlaneIndexedTriangle> meshTriangles)
        {
            _meshPointCount = meshPointCount;
            _meshTriangles = meshTriangles;
            // Cached edges belong to the old triangles, so they are dropped and rebuilt on the
            // next edge update.
            _indexedEdges = null;
        }

        /// <summary>
        /// Changes the object contours.
        /// </summary>
        public void ReinitializeContours(int contourCount, GradientBrush colorScaleBrush)
        {
            if (colorScaleBrush == null) throw new ArgumentNullException(nameof(colorScaleBrush));

            var newContours = new MeshContourVm[contourCount];

            for (var i = 0; i < contourCount; i++)
            {
                // Spreads contours evenly over 0..1: with 5 contours the ratios are 0, 0.25, 0.5,
                // 0.75, 1. With a count of 1 the single contour gets a ratio of 0.
                double ratio = contourCount > 1 ? (double)i / (contourCount - 1) : 0;
                var color = colorScaleBrush.GradientStops.GetRelativeColor(ratio);
                newContours[i] = new MeshContourVm(ratio, color, _isColorMapHidden);
            }

            MeshContours = newContours;
        }

        /// <summary>
        /// Sets the count of edge points.
        /// </summary>
        protected void ReinitializeEdges(int edgeCount)
        {
            Edges = edgeCount > 0 ? new Point3DCollection(edgeCount) : null;
            // A fresh collection may grow once more during its first fill.
            _edgesLocked = false;
        }

        public void ReinitializeEdges(IReadOnlyList<Point3D> meshPoints)
        {
            var wasEmpty = _edges == null;
            // Null and an empty list both mean edges off.
            var willBeEmpty = !(meshPoints is { Count: > 0 });

            // Only an on/off switch is handled here; with edges already on, new points do nothing
            // until the next position update.
            if (willBeEmpty == wasEmpty)
            {
                // no change.
                return;
            }

            if (!willBeEmpty)
            {
                // going from no edges to edges, recalculate points
                if (meshPoints.Count != _meshPointCount) throw new ArgumentException(
                    $"Cannot reinitialize edges. Got {meshPoints.Count} points, need {_meshPointCount}.", nameof(meshPoints));

                var nullableMeshPoints = meshPoints
                    .Select(pt => (Point3D?)pt)
                    .ToArray();

                // A new collection is allocated before the fill, because _edges is null when edges
                // are being turned on.
                ReinitializeEdges(_meshTriangles.Count * 3 / 2);
                UpdateEdges(nullableMeshPoints);
                return;
            }

            Edges = null;
        }

        /// <summary>
        /// Gets one of the three possible range types.
        /// </summary>
        protected (double MinimumValue, double MaximumValue) GetScaleRange(Range2D? localRange, Range2D? globalRange, Range2D? unifiedRange)
        {
            switch (_scaleRangeType)
            {
                case ScaleRangeType.Custom:
                    return (_customRangeMin, _customRangeMax);

                case ScaleRangeType.Local:
                    // A missing range falls back to 0..0.
                    return (localRange?.Start ?? default, localRange?.End ?? default);

                case ScaleRangeType.Global:
                    return (globalRange?.Start ?? default, globalRange?.End ?? default);

                case ScaleRangeType.Unified:
                    return (unifiedRange?.Start ?? default, unifiedRange?.End ?? default);

                default:
                    throw new ArgumentOutOfRangeException(nameof(_scaleRangeType));
            }
        }

        /// <summary>
        /// Updates image textures that are picked from the <paramref name="textureMaterialCache"/>.
        /// </summary>
        public void UpdateTextures(TextureMaterialCache textureMaterialCache, int? cameraPairIndex = null)
        {
            if (textureMaterialCache == null) throw new ArgumentNullException(nameof(textureMaterialCache));

            if (cameraPairIndex == null)
            {
                // update image texture for every camera image
                for (var i = 0; i < _imageSizes.Count; ++i)
                {
                    UpdateTexture(textureMaterialCache, i, _meshGeometries[i]);
                }
            }
            else
            {
                // update image texture for the selected camera image
                UpdateTexture(textureMaterialCache, cameraPairIndex.Value,
                    _meshGeometries.Single(item => true));
            }
        }

        /// <summary>
        /// Retrieves material from cache and updates the mesh.
        /// </summary>
        private void UpdateTexture(TextureMaterialCache textureMaterialCache, int imageIndex, MeshGeometryVm meshGeometry)
        {
            // if cached image size is known, make sure it is correct
            var cachedSize = textureMaterialCache.GetImageSize(imageIndex);
            var realSize = _imageSizes[imageIndex];

            if (cachedSize != null)
            {
                // The texture must match the image size that camera coordinates were computed for;
                // otherwise the texture coordinates would be wrong.
                if (!cachedSize.Value.Equals(realSize))
                {
                    throw new InvalidOperationException("The provided texture has an unexpected image size.");
                }
            }

            // get the correct material and update the mesh geometry
            var material = textureMaterialCache.GetMaterial(imageIndex);
            
            // this is the only update needed since the meshes are preinitialized
            meshGeometry.ImageMaterial = material;
        }

        /// <summary>
        /// Updates positions of the mesh points.
        /// </summary>
        protected void UpdatePositions(IReadOnlyList<Point3D?> points)
        {
            // All map values are 0 with a range of 0..0, which gives a surface without a real
            // value map.
            var mapValues = Enumerable.Repeat((double?)0d, points.Count).ToList();
            UpdatePositions(points, points, mapValues, 0, 0);
        }

        /// <summary>
        /// Updates positions of the mesh points, view is scaled by <paramref name="scaledWorldPoints"/>, camera image coordinates are computed from <paramref name="originalWorldPoints"/>.
        /// </summary>
        protected void UpdatePositions(IReadOnlyList<Point3D?> scaledWorldPoints, IReadOnlyList<Point3D?> originalWorldPoints,
            IReadOnlyList<double?> mapValues, double mapValueMin, double mapValueMax)
        {
            var originalCameraPoints = originalWorldPoints
                .Select(pt => pt == null ? null : CoordinatesMapper.WorldToSingleImage(pt.Value))
                .ToArray();
            
            UpdateGeometries(scaledWorldPoints, originalCameraPoints, mapValues, mapValueMin, mapValueMax);
            UpdateContours(scaledWorldPoints, mapValues, mapValueMin, mapValueMax);
            UpdateEdges(scaledWorldPoints);
        }

        /// <summary>
        /// Updates the object geometry.
        /// </summary>
        private void UpdateGeometries(IReadOnlyList<Point3D?> worldPts, IReadOnlyList<CameraPointPx?> cameraPts, IReadOnlyList<double?> mapValues, double mapValueMin, double mapValueMax)
        {
            if (worldPts == null) throw new ArgumentNullException(nameof(worldPts));
            if (_meshPointCount != worldPts.Count) throw new ArgumentException("Mesh point count mismatch.");
            if (cameraPts == null) throw new ArgumentNullException(nameof(cameraPts));
            if (_meshPointCount != cameraPts.Count) throw new ArgumentException("Camera point count mismatch.");
            if (mapValues == null) throw new ArgumentNullException(nameof(mapValues));
            if (_meshPointCount != mapValues.Count) throw new ArgumentException("Map value count mismatch.");

            // make local meshes - each one is for a single camera, enables sharing the points
            var meshes = new OptimizedMeshBuilder[_meshGeometries.Length];

            for (var cameraPairIndex = 0; cameraPairIndex < meshes.Length; cameraPairIndex++)
            {
                var imageSize = cameraPairIndex >= _imageSizes.Count ? null : (Size2I?)_imageSizes[cameraPairIndex];
                // Counts the points that belong to this camera, used to size the builder. The
                // extra mapping-only mesh has no image size, so it gets 0.
                var width = imageSize == null ? 0 : cameraPts.Count(item => item?.CameraIndex == cameraPairIndex);
                meshes[cameraPairIndex] = new OptimizedMeshBuilder(imageSize, mapValueMin, mapValueMax, width);
            }

            // generate the geometry, create as much points as can be shared between triangles
            Point3D worldPtA = default, worldPtB = default, worldPtC = default;
            CameraPointPx cameraPtA = default, cameraPtB = default, cameraPtC = default;
            double ptMapA = default, ptMapB = default, ptMapC = default;

            foreach (var triangle in _meshTriangles)
            {
                // filter-out invalid triangles
                if (!triangle.GetValidPoints(worldPts, ref worldPtA, ref worldPtB, ref worldPtC)) continue;
                if (!triangle.GetValidPoints(mapValues, ref ptMapA, ref ptMapB, ref ptMapC)) continue;
                // Valid but NaN values would break the color mapping, so such triangles are
                // skipped like missing points.
                if (double.IsNaN(ptMapA) || double.IsNaN(ptMapB) || double.IsNaN(ptMapC)) continue;

                // - some points may be located on other camera views, try to not break such triangles but it is possible
                //   this will result in invalid texture coordinates and distorted image, but we don't have other choice here
                // - the fallback camera index (CameraCount) actually points to the "mapping-only" mesh which does not
                //   use textures at all
                bool pointsFromTheSameCamera = triangle.GetValidPoints(cameraPts, ref cameraPtA, ref cameraPtB, ref cameraPtC)
                    && cameraPtA.CameraIndex == cameraPtB.CameraIndex
                    && cameraPtB.CameraIndex == cameraPtC.CameraIndex;
                // Triangles that mix cameras, or lack camera points, go to the mapping-only mesh
                // at index CameraCount.
                var index = pointsFromTheSameCamera ? cameraPtA.CameraIndex : CoordinatesMapper.CameraCount;

                // In the single-mesh layout index CameraCount is out of range, so mixed-camera
                // triangles are dropped there.
                if (index >= meshes.Length) continue;

                // add the triangle
                var mesh = meshes[index];
                // The builder is given the vertex index, so points shared between triangles of the
                // same mesh can be reused.
                mesh.AddNode(triangle.IdxA, worldPtA, cameraPtA.PointPx, ptMapA);
                mesh.AddNode(triangle.IdxB, worldPtB, cameraPtB.PointPx, ptMapB);
                mesh.AddNode(triangle.IdxC, worldPtC, cameraPtC.PointPx, ptMapC);
            }

            // save the mesh
            for (var i = 0; i < meshes.Length; i++)
            {
                // Every preallocated mesh is committed, including empty ones, so leftover
                // triangles from an earlier update are replaced.
                meshes[i].Commit(_meshGeometries[i]);
            }
        }

        /// <summary>
        /// Updates all object contours.
        /// </summary>
        private void UpdateContours(IReadOnlyList<Point3D?> points, IReadOnlyList<double?> mapValues, double mapValueMin, double mapValueMax)
        {
            // update contours
            foreach (var contour in _meshContours)
            {
                contour.Update(_meshTriangles, points, mapValues, mapValueMin, mapValueMax);
            }
        }

        /// <summary>
        /// Updates the edges of this object. Does nothing when edges are disabled.
        /// </summary>
        private void UpdateEdges(IReadOnlyList<Point3D?> points)
        {
            if (_edges == null) return;

            var oldEdges = _edges;
            // Edges is set to null first, then restored, so bindings see a new value and refresh
            // after the collection is changed in place.
            Edges = null;

            // get indexed edges
            if (_indexedEdges == null)
            {
                // Edges come from the triangle topology alone, so they are computed once per mesh
                // and reused for every position update.
                _indexedEdges = PlaneIndexedTriangle.GetIndexedEdges(_meshTriangles);
            }

            // calculate edge points
            var ptEdge1 = default(Point3D);
            var ptEdge2 = default(Point3D);

            var i = 0;

            foreach (var edge in _indexedEdges)
            {
                var hasValue = edge.GetValidPoints(points, ref ptEdge1, ref ptEdge2);

                foreach (var pt in new[] {ptEdge1, ptEdge2})
                {
                    // An edge with a missing endpoint keeps its two slots but gets placeholder
                    // points, so later edges do not shift position.
                    var edgePoint = hasValue ? pt.ToMPoint3D() : Media3dExtensions.EmptyPoint;

                    if (i < oldEdges.Count) oldEdges[i] = edgePoint;
                    else
                    {
                        // After the first fill the collection size is fixed; a later fill that
                        // needs more slots throws.
                        if (_edgesLocked) throw new InvalidOperationException("Logic error - the size of Edges collection is locked, adding more items is forbidden.");
                        oldEdges.Add(edgePoint);
                    }

                    i++;
                }
            }

            Edges = oldEdges;
            // Locked after the first full fill, since the edge count does not change until the
            // mesh is rebuilt.
            _edgesLocked = true;
        }
    }
}
