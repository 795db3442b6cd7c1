/*
 * Wraps library routines for finding a cylinder in camera data. It detects 2D key points in an
 * image, keeps the largest 3D point cluster by index, triangulates that cluster in image space,
 * fits a parametric cylinder, and rotates copies of stereo calibrations into a cylinder-aligned
 * coordinate system. The outputs line up in a chain: cluster indices feed TriangulateCluster,
 * inlier world points feed DetectCylinder, and the resulting DTO feeds GetCalibration. The methods
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Calibration.StereoMatching.Curves;
using GalriNor.Common;
using GalriNor.Common.CurveFitting;
using GalriNor.Common.Features;
using GalriNor.Common.PolygonArea;
using GalriNor.Common.Types;
using GalriNor.Pipeline.FitShapes;
using GalriNor.Tracking.ShapeDetectors;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;

namespace Privenex.Application.Calibration.Services;

/// <summary>
/// Implementation of the service that detects cylinder objects.
/// </summary>
public class CylinderDetectionService : ICylinderDetectionService
{
    #region IMPLEMENTATION: ICylinderDetectionService

    #region HELPER METHODS in 2D
    /// <inheritdoc/>
    public Point2D[] DetectKeyPoints(ImageB cameraImage, int minPointSpacing)
    {
        // Only the point spacing comes from the caller; the other detector settings are fixed.
        var feature = FeatureFactory.Create(FeatureKind.GoodFeaturesToTrack,
            0, minPointSpacing, 10,
            200d);
        return feature.DetectPoints(cameraImage);
    }

    /// <inheritdoc/>
    public List<int> GetLargestCluster(
        IReadOnlyList<Point3D> allWorldPoints,
        double minWorldClusterGap)
    {
        // No clustering if gap <= 0
        if (minWorldClusterGap <= 0)
            return allWorldPoints.Select((_, i) => i).ToList();

        // The returned values are indices into allWorldPoints, not points. When the gap is zero or
        // less, every index from 0 to n-1 is returned.
        return CylinderFitter.GetLargestCluster(allWorldPoints.ToArray(), minWorldClusterGap);
    }

    /// <inheritdoc/>
    public PlaneIndexedTriangle[] TriangulateCluster(
        IReadOnlyList<int> indices,
        IReadOnlyList<Point2D> imagePointsPx)
    {
        // At least three points are needed to form a triangle, so smaller clusters give an empty
        // array.
        if (indices.Count < 3)
            return Array.Empty<PlaneIndexedTriangle>();

        // The cluster's 2D points are gathered in index order, so the triangle vertices produced
        // next refer to positions within inliersPx.
        var inliersPx = indices.ConvertAllToArray(idx => imagePointsPx[idx]);
        var triangles = PolygonAreaGenerator.TriangulatePoints(
            Array.Empty<Point2D>(), inliersPx);

        // The triangles are remapped using indices, so their vertices refer to the caller's
        // original point indices rather than to positions in inliersPx.
        StagingMeshGenerator.NonConvexTriangleMesh.ReIndexTriangles(indices, triangles);
        return triangles;
    }

    /// <inheritdoc/>
    public Requests.Calibration.Dtos.ParametricCylinderDto DetectCylinder(
        IReadOnlyList<Point3D> inlierWorldPoints,
        double? diameter,
        out CylinderDetectionError error)
    {
        // Five or fewer points return null with TooFewPoints before any fitting is done.
        const int minPoints = 6;
        if (inlierWorldPoints.Count < minPoints)
        {
            error = CylinderDetectionError.TooFewPoints;
            return null;
        }

        var worldPoints = inlierWorldPoints.ToArray();

        var rect = Rectangle2D.CreateFromPointsXy(worldPoints);
        // The width is the larger side of the points' XY bounding rectangle; a 40 by 25 rectangle
        // gives 40.
        var cylinWidth = Math.Max(rect.Width, rect.Height);

        var mean = worldPoints.Mean();
        // The diameter is halved to a radius, for example 50 becomes 25. A null diameter stays
        // null through the lifted multiplication.
        var cylinder = CylinderFitter.EstimateUsingPolynomial(worldPoints, diameter * 0.5);
        if (cylinder == null)
        {
            error = CylinderDetectionError.FailedToEstimate;
            return null;
        }

        //Now parametric cylinder to compute radius.
        var result = CylinderFitter.Optimize(ref cylinder, worldPoints, diameter != null);
        // Optimize refines the cylinder through ref. Its last argument is true only when a
        // diameter was given, and an Error code returns null.
        if (result.Code == Solution.Error)
        {
            error = CylinderDetectionError.FailedToOptimize;
            return null;
        }

        // Ok is set only on this path; every failure path sets its own error code and returns
        // null.
        error = CylinderDetectionError.Ok;

        return new Requests.Calibration.Dtos.ParametricCylinderDto(
            cylinder.P0, cylinder.ZAxis, cylinder.Radius, cylinWidth, mean);
    }
    #endregion

    #region HELPER METHODS in 3D
    /// <inheritdoc />
    public IComputedCalibration3D[] GetCalibration(
        Requests.Calibration.Dtos.ParametricCylinderDto cylinder,
        IReadOnlyList<IComputedCalibration3D> calibrations,
        IDisplayCoordinatesMapperWithOptions3D mapper)
    {
        //Clone the calibrations to work with copies (in case of failure discard will be easy)
        var cloned =
            (from StandardCalibration3D c in calibrations
             select c.Calibration.CloneWith(c.Calibration.CoordinateSystem, 1)).ToArray();
        // The query with a typed range variable casts each element, so a mapper of any other type
        // throws InvalidCastException. The same applies to the calibrations query above.
        var innerMappers =
            from StereoCalibrationMapper m in ((DisplayCoordinatesMapperWithOptions3D)mapper).JoinedMapper.Mappers
            select m;
        // The rotation is derived from an infinite cylinder built from the DTO's axis point,
        // direction and radius, together with ZAxisAndXOrigin.
        var rotation = StereoCoordinateSystemDetector.ComputeCylindricalX(
            new InfiniteCylinder3D(cylinder.P0, cylinder.ZAxis, cylinder.Radius),
            cylinder.ZAxisAndXOrigin);
        cloned.AddIncrementalCoordinateSystem(innerMappers, rotation);

        // Each adjusted clone is wrapped back into a StandardCalibration3D, keeping the input
        // order.
        return
            cloned.ConvertAllToArray(c => new StandardCalibration3D(c));
    }
    #endregion
    #endregion
}
