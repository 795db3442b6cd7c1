/*
 * Builds a textured 3D mesh and point markers that show a pose result, from matching lists of
 * image points and world points. The constructor checks its inputs and reads the image size and
 * material for texture index 0 from the cache. It then builds the mesh with CreateMeshGeometry and
 * creates one InlierPoint3dVm per world point. SetCurrentZoom later rescales every marker from the
 * same RelativePointSize constant, so marker size follows the current zoom. In the mesh, position
 * i and texture coordinate i come from the same point pair, and triangle indices refer to that
 * shared numbering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Media3D;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Geometry;
using Point3D = GalriNor.Types.Geometry.Point3D;
using OxyPlot.Series;

namespace MideNia.Calibration.ViewModels.Markers;

public class PoseResultVisual3dVm : INotifyPropertyChanged
{
    /// <summary>
    /// Marker size as a fraction of the zoom value, used both at construction and in
    /// SetCurrentZoom.
    /// </summary>
    private const double RelativePointSize = 0.004;

    public PoseResultVisual3dVm(
        IReadOnlyList<Point2D> cameraPoints,
        IReadOnlyList<Point3D> worldPoints, 
        IReadOnlyList<PlaneIndexedTriangle> triangles, TextureMaterialCache textureMaterialCache, double zoomValue)
    {
        if (cameraPoints is null)
        {
            throw new ArgumentNullException(nameof(cameraPoints));
        }

        if (worldPoints is null)
        {
            throw new ArgumentNullException(nameof(worldPoints));
        }

        if (triangles is null)
        {
            throw new ArgumentNullException(nameof(triangles));
        }

        if (textureMaterialCache is null)
        {
            throw new ArgumentNullException(nameof(textureMaterialCache));
        }

        // A missing image size for texture index 0 is reported as a null argument named imageSize,
        // because the texture coordinates cannot be scaled without it.
        var imageSize = textureMaterialCache.GetImageSize(0) ??
                        throw new ArgumentNullException("imageSize");

        var meshGeometry = CreateMeshGeometry(cameraPoints, worldPoints, triangles, imageSize);

        var imageMaterial = textureMaterialCache.GetMaterial(0);
        meshGeometry.ImageMaterial = imageMaterial;

        MeshGeometry = meshGeometry;

        // Example: a zoom value of 250 gives 0.004 × 250 = 1.0 as each marker's size.
        var zoomInvariantPointSize = RelativePointSize * zoomValue;
        InlierPoints = worldPoints
            .Select(item => new InlierPoint3dVm(item, zoomInvariantPointSize))
            .ToArray();
    }

    public MeshGeometryVm MeshGeometry { get; }

    public IReadOnlyList<InlierPoint3dVm> InlierPoints { get; }

    /// <summary>
    /// Recomputes the marker size the same way as the constructor and pushes it to every existing
    /// marker, without rebuilding the mesh.
    /// </summary>
    public void SetCurrentZoom(double zoomValue)
    {
        var zoomInvariantPointSize = RelativePointSize * zoomValue;
        foreach (var inlierPoint in InlierPoints)
        {
            inlierPoint.ZoomInvariantSize = zoomInvariantPointSize;
        }
    }

    private static MeshGeometryVm CreateMeshGeometry(
        IReadOnlyList<Point2D> cameraPoints,
        IReadOnlyList<Point3D> worldPoints,
        IReadOnlyList<PlaneIndexedTriangle> triangles, Size2I imageSize)
    {
        if (cameraPoints is null)
        {
            throw new ArgumentNullException(nameof(cameraPoints));
        }

        if (worldPoints is null)
        {
            throw new ArgumentNullException(nameof(worldPoints));
        }

        // The counts must match because the positions and texture coordinates below are paired by
        // index.
        if (cameraPoints.Count != worldPoints.Count)
        {
            throw new ArgumentException("Camera point count mismatch.");
        }

        if (triangles is null)
        {
            throw new ArgumentNullException(nameof(triangles));
        }

        // With no points the mesh is left empty, which also keeps worldPoints[0] below from being
        // read on an empty list.
        if (cameraPoints.Count == 0)
        {
            return new MeshGeometryVm();
        }

        // Two extra positions that repeat the first world point are appended after the real ones.
        // With 4 points there are 6 positions, and the extras sit at indices 4 and 5.
        var positions = worldPoints
            .Select(item => item.ToMPoint3D())
            .Concat(new[] { worldPoints[0].ToMPoint3D(), worldPoints[0].ToMPoint3D() })
            .ToArray();

        // Each triangle becomes three consecutive indices in A, B, C order, so a list of n
        // triangles yields 3n indices.
        var indices = triangles
            .SelectMany(item => new[] { item.IdxA, item.IdxB, item.IdxC })
            .ToArray();

        // Two texture coordinates, (0,0) and (1,1), are appended to match the two extra positions,
        // so both arrays keep the same length.
        var textureCoordinates = cameraPoints
            .Select(item => item.ToImageTextureMPoint(imageSize))
            .Concat(new[] { new System.Windows.Point(0, 0), new System.Windows.Point(1, 1) })
            .ToArray();

        var meshGeometry = new MeshGeometryVm
        {
        };

        meshGeometry.Update(positions, indices, textureCoordinates, null);

        return meshGeometry;
    }

    /// <summary>
    /// The attribute applies to the event's backing field and excludes the handlers from binary
    /// serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) { PropertyChanged?.Invoke(this, eventArgs); }
}
